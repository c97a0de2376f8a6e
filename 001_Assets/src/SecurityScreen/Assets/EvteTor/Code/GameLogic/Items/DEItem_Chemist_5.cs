/// <summary>
/// Chemist level 5, Legendary, id "chemist_5"; it is excluded from draws by returning false.
/// </summary>
public class DEItem_Chemist_5 : DEItem_Chemist_4
{
    public override int level { get { return 5; } }
    public override Rarity rarity { get { return Rarity.Legendary; } }
    public override string itemTypeId { get { return "chemist_5"; } }
    public override bool canBeDrawn { get { return false; } }


}
