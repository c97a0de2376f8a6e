/// <summary>
/// Chemist level 8; the id switches to "chemist_" plus level, which all higher levels inherit.
/// </summary>
public class DEItem_Chemist_8 : DEItem_Chemist_7
{
    public override int level { get { return 8; } }
    public override string itemTypeId { get { return "chemist_" + level; } }
}
