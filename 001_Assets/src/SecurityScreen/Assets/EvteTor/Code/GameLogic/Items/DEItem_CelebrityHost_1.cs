/// <summary>
/// Celebrity host level 1, Rare; every formula uses level 1.
/// </summary>
public class DEItem_CelebrityHost_1 : DEItem_CelebrityHost
{
    public override Rarity rarity { get { return Rarity.Rare; } }
    public override int level { get { return 1; } }
}
