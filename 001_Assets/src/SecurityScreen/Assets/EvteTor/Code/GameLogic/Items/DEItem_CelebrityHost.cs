/// <summary>
/// Shared base for every celebrity host level; each subclass supplies only the level, and sometimes
/// a rarity or price change. All values scale with level: the type id is "celebrityhost_" plus
/// level, power is level×10, gold sell price is level×3, and the extra housing space shown in the
/// description is level×2. For level 5 that gives "celebrityhost_5", 50 power, 15 gold and 10
/// housing. Gold redraw probability is fixed at 1.0.
/// </summary>
public abstract class DEItem_CelebrityHost : DEItem
{
    public override string itemTypeId { get { return "celebrityhost_" + level; } }
    public override string iconPath { get { return "icon_celebrityhost@unitConcepts1Atlas"; } }
    public override bool isFullIcon { get { return true; } }
    public override string bottomText { get { return Priralin.UIText.Get("level_n_abbreviated", level.ToString()); } }
    public override string titleText { get { return Priralin.UIText.Get("item_celebrityhost_title", level.ToString()); } }
    public override string descriptionText { get { return Priralin.UIText.Get("item_celebrityhost_descr", AdditionalHousingSpace().ToString()); } }
    public override int additionalPowerGiven { get { return level * 10; } }
    public override DECurrencyAmount sellPrice { get { return DECurrencyAmount.Create(DECurrencyType.Gold, level * 3); } }

    public int AdditionalHousingSpace() 
    {
        return level * 2;
    }

    public override float goldRedrawProbability {
        get {
            return 1.0f; 
        }
    }


}
