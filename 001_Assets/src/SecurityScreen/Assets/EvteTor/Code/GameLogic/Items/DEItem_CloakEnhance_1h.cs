/// <summary>
/// One-hour cloak extension, Common, level 1. It is labeled in hours and sells for 60×15 = 900
/// BadBlue.
/// </summary>
public class DEItem_CloakEnhance_1h : DEItem_CloakEnhance {
    public override Rarity rarity { get { return Rarity.Common; } }
    public override string itemTypeId { get { return "cloak_enhance_1h"; } }
    public override System.TimeSpan additionalCloakTime { get { return new System.TimeSpan(1, 0, 0); } }
    public override int level { get { return 1; } }
}
