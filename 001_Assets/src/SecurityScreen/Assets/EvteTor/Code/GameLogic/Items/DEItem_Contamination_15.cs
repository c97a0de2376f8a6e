/// <summary>
/// Contamination level 15; damage per second works out to 175.
/// </summary>
public class DEItem_Contamination_15 : DEItem_Contamination_14
{
    public override int level { get { return 15; } }
}
