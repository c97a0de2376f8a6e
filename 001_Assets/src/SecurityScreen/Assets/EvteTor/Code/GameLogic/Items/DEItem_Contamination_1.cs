/// <summary>
/// Contamination level 1, SuperRare with a super-rare background. It deals a fixed 5 damage per
/// second and cannot be drawn.
/// </summary>
public class DEItem_Contamination_1 : DEItem_Contamination
{
    public override string customBackgroundSprite { get { return "item_background_superrare"; } }
    public override Rarity rarity { get { return Rarity.SuperRare; } }
    public override int level { get { return 1; } }
    public override bool canBeDrawn { get { return false; } }
    public override float damagePerSecond { get { return 5f; } }
}
