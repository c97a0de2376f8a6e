/// <summary>
/// Contamination level 10; inherited damage is 9×12.5 = 112.5, shown as 112.
/// </summary>
public class DEItem_Contamination_10 : DEItem_Contamination_9
{
    public override int level { get { return 10; } }
}
