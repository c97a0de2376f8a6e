/// <summary>
/// Celebrity host level 7, Epic; sells for 21 gold times 2.5.
/// </summary>
public class DEItem_CelebrityHost_7 : DEItem_CelebrityHost_6
{
    public override Rarity rarity { get { return Rarity.Epic; } }
    public override int level { get { return 7; } }
}
