/// <summary>
/// Chemist level 2, SuperRare, id "chemist_2", with a 20% production bonus.
/// </summary>
public class DEItem_Chemist_2 : DEItem_Chemist_1
{
    public override int level { get { return 2; } }
    public override Rarity rarity { get { return Rarity.SuperRare; } }
    public override string itemTypeId { get { return "chemist_2"; } }
}
