/// <summary>
/// Contamination level 4, now Legendary; 37.5 damage per second, shown as 37.
/// </summary>
public class DEItem_Contamination_4 : DEItem_Contamination_3
{
    public override Rarity rarity { get { return Rarity.Legendary; } }
    public override int level { get { return 4; } }
}
