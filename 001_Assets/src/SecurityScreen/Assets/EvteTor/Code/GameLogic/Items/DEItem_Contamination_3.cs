/// <summary>
/// Contamination level 3, Epic, dealing 25 damage per second. Forging it takes 3 previous-level
/// items, and it is no longer drawable, which all higher levels inherit.
/// </summary>
public class DEItem_Contamination_3 : DEItem_Contamination_2
{
    public override int level { get { return 3; } }
    public override bool forgeCombinationUsesPreviousLevelItems { get { return true; } }
    public override int forgeCombinationUsesItemCount { get { return 3; } }

    public override bool canBeDrawn { get { return false; } }

}
