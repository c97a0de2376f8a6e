/// <summary>
/// Sniper conversion level 4, SuperRare; sells for 2000 BadBlue and keeps level 3's null recipe.
/// </summary>
public class DEItem_ConvertDefendingUnits_Sniper_4 : DEItem_ConvertDefendingUnits_Sniper_3
{
    public override string itemTypeId { get { return "convert_sniper_4"; } }
    public override Rarity rarity { get { return Rarity.SuperRare; } }
    public override int level { get { return 4; } }
}
