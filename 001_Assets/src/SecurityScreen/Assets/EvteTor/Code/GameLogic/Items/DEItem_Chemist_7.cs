/// <summary>
/// Chemist level 7, Notorious; forging it takes 4 cards and uses previous-level items. It stays
/// non-drawable through level 6's override.
/// </summary>
public class DEItem_Chemist_7 : DEItem_Chemist_6
{
    public override int level { get { return 7; } }
    public override Rarity rarity { get { return Rarity.Notorious; } }
    public override string itemTypeId { get { return "chemist_7"; } }
    protected override int numberOfCardsToForgeThis { get { return 4; } }
    public override bool forgeCombinationUsesPreviousLevelItems { get { return true; } }

}
