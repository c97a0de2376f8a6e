/// <summary>
/// Celebrity host level 9, Epic; extra housing space shown is 18.
/// </summary>
public class DEItem_CelebrityHost_9 : DEItem_CelebrityHost_8
{
    public override Rarity rarity { get { return Rarity.Epic; } }
    public override int level { get { return 9; } }
}
