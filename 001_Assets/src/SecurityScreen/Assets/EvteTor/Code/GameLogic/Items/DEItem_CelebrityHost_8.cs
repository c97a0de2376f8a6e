/// <summary>
/// Celebrity host level 8, Epic; power given works out to 80.
/// </summary>
public class DEItem_CelebrityHost_8 : DEItem_CelebrityHost_7
{
    public override Rarity rarity { get { return Rarity.Epic; } }
    public override int level { get { return 8; } }
}
