/// <summary>
/// Celebrity host level 12, Legendary; power works out to 120.
/// </summary>
public class DEItem_CelebrityHost_12 : DEItem_CelebrityHost_11
{
    public override Rarity rarity { get { return Rarity.Legendary; } }
    public override int level { get { return 12; } }
}
