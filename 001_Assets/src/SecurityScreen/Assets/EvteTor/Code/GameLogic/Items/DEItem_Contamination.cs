/// <summary>
/// Shared base for contamination items, with id "contamination_" plus level and power of level×10.
/// The gold sell price is level×3 tripled, so level 4 sells for 36. Damage per second defaults to 0
/// until a level overrides it, and the description truncates it to an int. Availability builds a
/// new mansion on every read and requires its spreadsheet max level to be at least 14.
/// </summary>
public abstract class DEItem_Contamination : DEItem
{
    public override string itemTypeId { get { return "contamination_" + level; } }
    public override string iconPath { get { return "icon_contamination@unitConcepts1Atlas"; } }
    public override bool isFullIcon { get { return true; } }
    public override string bottomText { get { return Priralin.UIText.Get("level_n_abbreviated", level.ToString()); } }
    public override string titleText { get { return Priralin.UIText.Get("item_contamination_title", level.ToString()); } }
    public override string descriptionText { get { return Priralin.UIText.Get("item_contamination_descr", ((int)damagePerSecond).ToString()); } }
    public virtual float damagePerSecond { get { return 0f; } }
    public override DECurrencyAmount sellPrice { get { return DECurrencyAmount.Create(DECurrencyType.Gold, level * 3) * 3f; } }
    public override int additionalPowerGiven { get { return level * 10; } }


    public override bool isAvailable {
        get {
            DEObject_Mansion mansion = new DEObject_Mansion();
            return mansion.spreadsheet.maxLevel >= 14;
        }
    }
}
