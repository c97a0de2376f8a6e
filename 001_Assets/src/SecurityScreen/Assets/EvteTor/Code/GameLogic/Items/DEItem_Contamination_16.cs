/// <summary>
/// Contamination level 16; 187.5 damage per second, shown as 187.
/// </summary>
public class DEItem_Contamination_16 : DEItem_Contamination_15
{
    public override int level { get { return 16; } }
}
