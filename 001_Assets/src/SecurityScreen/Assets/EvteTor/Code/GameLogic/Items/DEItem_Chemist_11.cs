/// <summary>
/// Chemist level 11, keeping level 7's Notorious rarity and forge rules.
/// </summary>
public class DEItem_Chemist_11 : DEItem_Chemist_10
{
    public override int level { get { return 11; } }
}
