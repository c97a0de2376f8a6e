/// <summary>
/// Sniper conversion level 3, SuperRare, priced at 1500 BadBlue. It is flagged for removal from
/// forge prerequisites and cannot be drawn. ItemsToFormThis returns null, and levels 4 and 5
/// inherit all of these settings.
/// </summary>
public class DEItem_ConvertDefendingUnits_Sniper_3 : DEItem_ConvertDefendingUnits_Sniper_2
{
    public override string itemTypeId { get { return "convert_sniper_3"; } }
    public override Rarity rarity { get { return Rarity.SuperRare; } }
    public override int level { get { return 3; } }
    public override bool removeFromForgePreReqs { get { return true; } }
    public override bool canBeDrawn { get { return false; } }
    public override Priralin.ImmutableList<DEItem> ItemsToFormThis() {
        return null;
    }
}
