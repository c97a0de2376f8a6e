/// <summary>
/// Celebrity host level 13, Notorious; forging it consumes previous-level items, and levels 14–18
/// inherit both settings.
/// </summary>
public class DEItem_CelebrityHost_13 : DEItem_CelebrityHost_12
{
    public override Rarity rarity { get { return Rarity.Notorious; } }
    public override int level { get { return 13; } }
    public override bool forgeCombinationUsesPreviousLevelItems { get { return true; } }
}
