/// <summary>
/// Celebrity host level 14, keeping level 13's Notorious rarity and forge rule.
/// </summary>
public class DEItem_CelebrityHost_14 : DEItem_CelebrityHost_13
{
    public override int level { get { return 14; } }
}
