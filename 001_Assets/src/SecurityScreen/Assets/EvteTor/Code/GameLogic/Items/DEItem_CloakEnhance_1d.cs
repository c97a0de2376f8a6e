/// <summary>
/// One-day cloak extension, Rare, level 4. Days equals 1, so it is labeled in days and sells for
/// 21600 BadBlue.
/// </summary>
public class DEItem_CloakEnhance_1d : DEItem_CloakEnhance_12h {
    public override Rarity rarity { get { return Rarity.Rare; } }
    public override string itemTypeId { get { return "cloak_enhance_1d"; } }
    public override System.TimeSpan additionalCloakTime { get { return new System.TimeSpan(24, 0, 0); } }
    public override int level { get { return 4; } }
}
