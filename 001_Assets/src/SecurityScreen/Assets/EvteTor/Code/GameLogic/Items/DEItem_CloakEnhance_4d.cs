/// <summary>
/// Four-day cloak extension, SuperRare, level 6. It is labeled as 4 days and sells for 5760×15 =
/// 86400 BadBlue.
/// </summary>
public class DEItem_CloakEnhance_4d : DEItem_CloakEnhance_2d {
    public override Rarity rarity { get { return Rarity.SuperRare; } }
    public override string itemTypeId { get { return "cloak_enhance_4d"; } }
    public override System.TimeSpan additionalCloakTime { get { return new System.TimeSpan(96, 0, 0); } }
    public override int level { get { return 6; } }
}
