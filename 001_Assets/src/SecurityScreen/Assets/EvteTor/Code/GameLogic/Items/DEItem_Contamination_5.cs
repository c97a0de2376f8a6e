/// <summary>
/// Contamination level 5, Legendary; damage per second works out to 50.
/// </summary>
public class DEItem_Contamination_5 : DEItem_Contamination_4
{
    public override int level { get { return 5; } }
}
