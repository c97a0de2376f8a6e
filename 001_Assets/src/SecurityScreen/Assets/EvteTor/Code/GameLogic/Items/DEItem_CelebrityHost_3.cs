/// <summary>
/// Celebrity host level 3, the first SuperRare level.
/// </summary>
public class DEItem_CelebrityHost_3 : DEItem_CelebrityHost_2
{
    public override Rarity rarity { get { return Rarity.SuperRare; } }
    public override int level { get { return 3; } }
}
