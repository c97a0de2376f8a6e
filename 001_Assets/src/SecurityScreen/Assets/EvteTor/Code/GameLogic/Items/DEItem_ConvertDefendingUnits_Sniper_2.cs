/// <summary>
/// Sniper conversion level 2, Rare; the inherited formula prices it at 1000 BadBlue.
/// </summary>
public class DEItem_ConvertDefendingUnits_Sniper_2 : DEItem_ConvertDefendingUnits_Sniper_1
{
    public override string itemTypeId { get { return "convert_sniper_2"; } }
    public override Rarity rarity { get { return Rarity.Rare; } }
    public override int level { get { return 2; } }
}
