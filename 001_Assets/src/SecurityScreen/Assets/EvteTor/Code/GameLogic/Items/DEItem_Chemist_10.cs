/// <summary>
/// Chemist level 10; id "chemist_10" comes from level 8's rule.
/// </summary>
public class DEItem_Chemist_10 : DEItem_Chemist_9
{
    public override int level { get { return 10; } }
}
