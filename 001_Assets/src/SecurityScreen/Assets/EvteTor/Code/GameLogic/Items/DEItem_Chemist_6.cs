/// <summary>
/// Chemist level 6, Legendary, id "chemist_6", also excluded from draws.
/// </summary>
public class DEItem_Chemist_6 : DEItem_Chemist_5
{
    public override int level { get { return 6; } }
    public override Rarity rarity { get { return Rarity.Legendary; } }
    public override string itemTypeId { get { return "chemist_6"; } }
    public override bool canBeDrawn { get { return false; } }

}
