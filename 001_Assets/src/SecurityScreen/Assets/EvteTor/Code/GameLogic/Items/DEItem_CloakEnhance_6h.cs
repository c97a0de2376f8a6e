/// <summary>
/// Six-hour cloak extension, Common, level 2. It is labeled in hours and sells for 360×15 = 5400
/// BadBlue.
/// </summary>
public class DEItem_CloakEnhance_6h : DEItem_CloakEnhance_1h {
    public override Rarity rarity { get { return Rarity.Common; } }
    public override string itemTypeId { get { return "cloak_enhance_6h"; } }
    public override System.TimeSpan additionalCloakTime { get { return new System.TimeSpan(6, 0, 0); } }
    public override int level { get { return 2; } }
}
