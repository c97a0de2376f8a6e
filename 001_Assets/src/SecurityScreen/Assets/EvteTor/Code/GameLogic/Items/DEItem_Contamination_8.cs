/// <summary>
/// Contamination level 8; 87.5 damage per second, shown as 87.
/// </summary>
public class DEItem_Contamination_8 : DEItem_Contamination_7
{
    public override int level { get { return 8; } }
}
