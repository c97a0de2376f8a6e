/// <summary>
/// Chemist level 9, whose id resolves to "chemist_9" through level 8's rule.
/// </summary>
public class DEItem_Chemist_9 : DEItem_Chemist_8
{
    public override int level { get { return 9; } }
}
