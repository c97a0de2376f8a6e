/// <summary>
/// Celebrity host level 2, Rare; extra housing space is 4.
/// </summary>
public class DEItem_CelebrityHost_2 : DEItem_CelebrityHost_1
{
    public override Rarity rarity { get { return Rarity.Rare; } }
    public override int level { get { return 2; } }
}
