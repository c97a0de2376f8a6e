/// <summary>
/// Contamination level 9; damage per second works out to 100.
/// </summary>
public class DEItem_Contamination_9 : DEItem_Contamination_8
{
    public override int level { get { return 9; } }
}
