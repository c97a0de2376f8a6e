/// <summary>
/// Contamination level 14; 162.5 damage per second, shown as 162.
/// </summary>
public class DEItem_Contamination_14 : DEItem_Contamination_13
{
    public override int level { get { return 14; } }
}
