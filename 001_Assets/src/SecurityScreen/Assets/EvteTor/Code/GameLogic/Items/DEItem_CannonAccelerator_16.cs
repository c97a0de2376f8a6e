/// <summary>
/// Cannon accelerator item at level 16, inheriting everything else from level 15.
/// </summary>
public class DEItem_CannonAccelerator_16 : DEItem_CannonAccelerator_15 {
    public override int level { get { return 16; } }
}
