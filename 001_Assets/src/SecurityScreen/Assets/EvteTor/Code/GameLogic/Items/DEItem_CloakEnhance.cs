/// <summary>
/// Shared base for cloak-time items, where each subclass supplies only a TimeSpan, a level and a
/// rarity. AdditionalCloakTimeString labels the time in its largest non-empty unit (days, then
/// hours, then minutes) and truncates it, so 36 hours would show as 1 day. Under one minute it logs
/// an error and returns "". The BadBlue sell price is total minutes×15 clamped to 150000, so 1 hour
/// gives 900. Equipping and unequipping change the time only while the structure is cloaked. Equip
/// passes the negated span to DeductCloakingTime and unequip passes it positive, so a matched pair
/// cancels out.
/// </summary>
public abstract class DEItem_CloakEnhance : DEItem {
    public abstract System.TimeSpan additionalCloakTime { get; }

    public override Rarity rarity { get { return Rarity.Common; } }
    public override string iconPath { get { return "icon_cloak_enhance@unitConcepts1Atlas"; } }
    public override bool isFullIcon { get { return false; } }
    public override string bottomText { get { return AdditionalCloakTimeString(); } }
    public override string titleText { get { return Priralin.UIText.Get("item_cloak_enhance_title", AdditionalCloakTimeString()); } }
    public override string descriptionText { get { return Priralin.UIText.Get("item_cloak_enhance_description", AdditionalCloakTimeString()); } }
    public override DECurrencyAmount sellPrice { get { return DECurrencyAmount.Create(DECurrencyType.BadBlue, DEMath.Clamp((int)(additionalCloakTime.TotalMinutes) * 15, 0, 150000)); } }
    public override string customBackgroundSprite { get { return "item_background_timerelated"; } }

    public string AdditionalCloakTimeString() {
        if(additionalCloakTime.Days >= 1) {
            return Priralin.UIText.Get("time_days_abbreviated", ((int)(additionalCloakTime.TotalDays)).ToString()); 
        }else if(additionalCloakTime.Hours >= 1) {
            return Priralin.UIText.Get("time_hours_abbreviated", ((int)(additionalCloakTime.TotalHours)).ToString()); 
        }else if(additionalCloakTime.Minutes >= 1) {
            return Priralin.UIText.Get("time_minutes_abbreviated", ((int)(additionalCloakTime.TotalMinutes)).ToString()); 
        }
        DEDebug.LogError("Unable to compute speedup string");
        return "";
    }

    public override void OnUnequip(DEObject_Structure structure) {
        if(structure.isCloaked) {
            structure.DeductCloakingTime(this.additionalCloakTime);
        }
    }

    public override void OnEquip(DEObject_Structure structure) {
        if(structure.isCloaked) {
            structure.DeductCloakingTime(-this.additionalCloakTime);
        }
    }
}
