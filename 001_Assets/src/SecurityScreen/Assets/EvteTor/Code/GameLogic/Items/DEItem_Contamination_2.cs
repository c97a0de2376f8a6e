/// <summary>
/// Contamination level 2, Epic with a legendary background, and drawable again. Forging it takes 4
/// previous-level items. Damage becomes (level−1)×12.5, which every higher level inherits, so this
/// level deals 12.5, shown as 12.
/// </summary>
public class DEItem_Contamination_2 : DEItem_Contamination_1
{
    public override string customBackgroundSprite { get { return "item_background_legendary"; } }
    public override Rarity rarity { get { return Rarity.Epic; } }
    public override int level { get { return 2; } }
    public override bool forgeCombinationUsesPreviousLevelItems { get { return true; } }
    public override int forgeCombinationUsesItemCount { get { return 4; } }
    public override bool canBeDrawn { get { return true; } }
    public override float damagePerSecond { get { return (level - 1) * 12.5f; } }
}
