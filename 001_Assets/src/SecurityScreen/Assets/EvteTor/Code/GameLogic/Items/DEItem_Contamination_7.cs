/// <summary>
/// Contamination level 7; damage per second works out to 75.
/// </summary>
public class DEItem_Contamination_7 : DEItem_Contamination_6
{
    public override int level { get { return 7; } }
}
