/// <summary>
/// Twelve-hour cloak extension, Rare, level 3. It is labeled in hours and sells for 720×15 = 10800
/// BadBlue.
/// </summary>
public class DEItem_CloakEnhance_12h : DEItem_CloakEnhance_6h {
    public override Rarity rarity { get { return Rarity.Rare; } }
    public override string itemTypeId { get { return "cloak_enhance_12h"; } }
    public override System.TimeSpan additionalCloakTime { get { return new System.TimeSpan(12, 0, 0); } }
    public override int level { get { return 3; } }
}
