/// <summary>
/// Contamination level 6; 62.5 damage per second, shown as 62.
/// </summary>
public class DEItem_Contamination_6 : DEItem_Contamination_5
{
    public override int level { get { return 6; } }
}
