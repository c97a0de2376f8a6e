/// <summary>
/// Celebrity host level 10, Legendary; inherits level 6's 2.5× sell price.
/// </summary>
public class DEItem_CelebrityHost_10 : DEItem_CelebrityHost_9
{
    public override Rarity rarity { get { return Rarity.Legendary; } }
    public override int level { get { return 10; } }
}
