/// <summary>
/// Celebrity host level 5, SuperRare; gold sell price is 15.
/// </summary>
public class DEItem_CelebrityHost_5 : DEItem_CelebrityHost_4
{
    public override Rarity rarity { get { return Rarity.SuperRare; } }
    public override int level { get { return 5; } }
}
