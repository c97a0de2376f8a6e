/// <summary>
/// Sniper conversion at level 1, Rare, creating "sniper" objects. It sells for 500×level BadBlue,
/// so 500 here. Levels 2–6 inherit this price formula, the target type and the icon, so level 4
/// sells for 2000.
/// </summary>
public class DEItem_ConvertDefendingUnits_Sniper_1 : DEItem_ConvertDefendingUnits
{
    protected override string objectTypeIdToCreate { get { return "sniper"; } }
    public override string iconPath { get { return "sniper_icon@unitConceptsAtlas"; } }
    public override DECurrencyAmount sellPrice { get { return DECurrencyAmount.Create(DECurrencyType.BadBlue, 500 * this.level); } }
    public override string itemTypeId { get { return "convert_sniper_1"; } }
    public override Rarity rarity { get { return Rarity.Rare; } }
    public override int level { get { return 1; } }
}
