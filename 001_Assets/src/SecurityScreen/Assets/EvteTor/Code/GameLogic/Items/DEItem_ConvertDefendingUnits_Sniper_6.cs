/// <summary>
/// Sniper conversion level 6, Epic, priced at 3000 BadBlue. It replaces level 3's null recipe with
/// the base ItemsToFormThis_Default result. It still keeps the forge-prerequisite removal flag and
/// stays non-drawable.
/// </summary>
public class DEItem_ConvertDefendingUnits_Sniper_6 : DEItem_ConvertDefendingUnits_Sniper_5
{
    public override string itemTypeId { get { return "convert_sniper_6"; } }
    public override Rarity rarity { get { return Rarity.Epic; } }
    public override int level { get { return 6; } }
    public override bool removeFromForgePreReqs { get { return true; } }
    public override bool canBeDrawn { get { return false; } }
    public override Priralin.ImmutableList<DEItem> ItemsToFormThis() {
        return base.ItemsToFormThis_Default();
    }
}
