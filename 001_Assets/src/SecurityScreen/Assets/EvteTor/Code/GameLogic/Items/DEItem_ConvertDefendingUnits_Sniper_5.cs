/// <summary>
/// Sniper conversion level 5; at level 5 the background switches to super-rare, and it sells for
/// 2500.
/// </summary>
public class DEItem_ConvertDefendingUnits_Sniper_5 : DEItem_ConvertDefendingUnits_Sniper_4
{
    public override string itemTypeId { get { return "convert_sniper_5"; } }
    public override Rarity rarity { get { return Rarity.SuperRare; } }
    public override int level { get { return 5; } }
}
