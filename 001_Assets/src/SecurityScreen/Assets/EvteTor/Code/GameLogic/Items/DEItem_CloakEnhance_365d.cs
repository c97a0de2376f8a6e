/// <summary>
/// 365-day cloak extension, Legendary, level 7. Its 525600 minutes×15 exceeds the cap, so it sells
/// for 150000 BadBlue.
/// </summary>
public class DEItem_CloakEnhance_365d : DEItem_CloakEnhance_4d {
    public override Rarity rarity { get { return Rarity.Legendary; } }
    public override string itemTypeId { get { return "cloak_enhance_365d"; } }
    public override System.TimeSpan additionalCloakTime { get { return new System.TimeSpan(24 * 365, 0, 0); } }
    public override int level { get { return 7; } }
}
