/// <summary>
/// Contamination level 12; 137.5 damage per second, displayed truncated as 137.
/// </summary>
public class DEItem_Contamination_12 : DEItem_Contamination_11
{
    public override int level { get { return 12; } }
}
