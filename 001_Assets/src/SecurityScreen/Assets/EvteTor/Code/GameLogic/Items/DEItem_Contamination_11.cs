/// <summary>
/// Contamination level 11; inherited damage formula gives 125 per second.
/// </summary>
public class DEItem_Contamination_11 : DEItem_Contamination_10
{
    public override int level { get { return 11; } }
}
