/// <summary>
/// Two-day cloak extension, SuperRare, level 5. It is labeled as 2 days and sells for 2880×15 =
/// 43200 BadBlue.
/// </summary>
public class DEItem_CloakEnhance_2d : DEItem_CloakEnhance_1d {
    public override Rarity rarity { get { return Rarity.SuperRare; } }
    public override string itemTypeId { get { return "cloak_enhance_2d"; } }
    public override System.TimeSpan additionalCloakTime { get { return new System.TimeSpan(48, 0, 0); } }
    public override int level { get { return 5; } }
}
