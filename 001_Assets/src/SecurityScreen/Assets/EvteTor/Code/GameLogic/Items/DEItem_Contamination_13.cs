/// <summary>
/// Contamination level 13; damage per second works out to 150.
/// </summary>
public class DEItem_Contamination_13 : DEItem_Contamination_12
{
    public override int level { get { return 13; } }
}
