/// <summary>
/// Celebrity host level 11, Legendary; type id becomes "celebrityhost_11".
/// </summary>
public class DEItem_CelebrityHost_11 : DEItem_CelebrityHost_10
{
    public override Rarity rarity { get { return Rarity.Legendary; } }
    public override int level { get { return 11; } }
}
