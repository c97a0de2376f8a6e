/// <summary>
/// Shared base for chemist items, where each level adds 0.1 production per hour, shown in the
/// description as a whole percent (level 3 gives 30). Power is 5×level. The BadBlue sell price is
/// production×200000 clamped to 0–150000, so level 1 sells for 20000 and level 8 would reach 160000
/// but is capped at 150000. Equipping on a lab first collects its pending BadBlue and then depletes
/// it to 0%, so the old rate is settled before the new one applies.
/// </summary>
public abstract class DEItem_Chemist : DEItem
{
    public override Rarity rarity { get { return Rarity.Common; } }
    public override string iconPath { get { return "icon_chemist@unitConcepts1Atlas"; } }
    public override bool isFullIcon { get { return true; } }
    public override string bottomText { get { return Priralin.UIText.Get("level_n_abbreviated", level.ToString()); } }
    public override string titleText { get { return Priralin.UIText.Get("item_chemist_title", level.ToString()); } }
    public override string descriptionText { get { return Priralin.UIText.Get("item_chemist_descr", ((int)(additionalProductionPerHour * 100)).ToString()); } }
    public override int additionalPowerGiven { get { return 5 * level; } }
    public float additionalProductionPerHour { get { return 0.1f * level; } }
    public override DECurrencyAmount sellPrice { get { 

            return DECurrencyAmount.Create(DECurrencyType.BadBlue, DEMath.Clamp((int)(additionalProductionPerHour * 200000), 0, 150000)); 
        
        } }

    public override void OnEquip(DEObject_Structure structure)
    {
        var lab = structure as DEObject_Lab;
        if(lab != null)
        {
            lab.ProcessCollectMessage(DECurrencyType.BadBlue); // must do this before adjusting production rate, o/w users get extra moneyz
            lab.DepleteToPercentage(0.0f);
        }
    }
}
