/// <summary>
/// Conversion item at level 1, Rare, with id "convert_hustler_1". It creates "grenadier" objects
/// and shows the dealer icon. It sells for 400×level BadBlue, here 400, and keeps the time-related
/// background because its level is below 5.
/// </summary>
public class DEItem_ConvertDefendingUnits_Hustler_1 : DEItem_ConvertDefendingUnits
{
    protected override string objectTypeIdToCreate { get { return "grenadier"; } }
    public override string iconPath { get { return "dealer_icon@unitConceptsAtlas"; } }
    public override DECurrencyAmount sellPrice { get { return DECurrencyAmount.Create(DECurrencyType.BadBlue, 400 * this.level); } }
    public override string itemTypeId { get { return "convert_hustler_1"; } }
    public override Rarity rarity { get { return Rarity.Rare; } }
    public override int level { get { return 1; } }
}
