/// <summary>
/// Cannon accelerator item at level 15, inheriting everything else from level 14.
/// </summary>
public class DEItem_CannonAccelerator_15 : DEItem_CannonAccelerator_14 {
    public override int level { get { return 15; } }
}
