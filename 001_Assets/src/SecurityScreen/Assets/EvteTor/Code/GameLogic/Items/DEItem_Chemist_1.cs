/// <summary>
/// Chemist level 1, SuperRare, with the explicit type id "chemist_1".
/// </summary>
public class DEItem_Chemist_1 : DEItem_Chemist
{
    public override int level { get { return 1; } }
    public override Rarity rarity { get { return Rarity.SuperRare; } }
    public override string itemTypeId { get { return "chemist_1"; } }
}
