/// <summary>
/// Celebrity host level 4, SuperRare; power given is 40.
/// </summary>
public class DEItem_CelebrityHost_4 : DEItem_CelebrityHost_3
{
    public override Rarity rarity { get { return Rarity.SuperRare; } }
    public override int level { get { return 4; } }
}
