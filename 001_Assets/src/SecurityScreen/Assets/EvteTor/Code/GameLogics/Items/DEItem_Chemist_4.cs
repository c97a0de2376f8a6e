/// <summary>
/// Level-4 legendary chemist item that reuses DEItem_Chemist_3, overriding only its level, rarity
/// and type id.
/// </summary>
public class DEItem_Chemist_4 : DEItem_Chemist_3
{
    public override int level { get { return 4; } }
    public override Rarity rarity { get { return Rarity.Legendary; } }
    public override string itemTypeId { get { return "chemist_4"; } }

}
