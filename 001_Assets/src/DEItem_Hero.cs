/*
 * Represents heroes as equippable items with a regeneration timer. The timer is stored as an
 * absolute `nextRegenerationTime`, persisted by `ToData` and `Restore`, and reset to the owner
 * world's current time plus `timeToRegenerate` on equip. Time left, readiness and the gold cost to
 * skip the wait are all computed from the clock of the world that owns the item's inventory.
 * Unequipping from a unit storage removes every housed unit whose type matches the hero. Biker
 * needs mansion level 6 and Celeste level 9, and both regenerate in 30 minutes.
 */
using UnityEngine;
using Priralin;

using System;

public abstract class DEItem_Hero : DEItem
{
    /// <summary>
    /// This is an absolute time in the owner world's clock. When restored without a saved value it
    /// is `DateTime.MinValue`, which makes the hero ready at once.
    /// </summary>
    public DateTime nextRegenerationTime;

    public abstract string objectTypeId { get; }
    public abstract TimeSpan timeToRegenerate { get; }
    
    protected DEItem_Hero() {}
    public virtual int requiredMansionLevel { get { return 6; } }
	public override bool isFullIcon { get { return true; }}
	public override int additionalPowerGiven { get { return 200; }}
	public override int level { get { return 1; }}
	/// <summary>
	/// Returns `TimeSpan.MaxValue` unless the item sits in an inventory whose owner has a world.
	/// The result is negative once the regeneration time has passed.
	/// </summary>
	public TimeSpan timeLeftToRegenerate { get {
        if (inventory == null || inventory.owner == null || inventory.owner.world == null) return TimeSpan.MaxValue;
        return nextRegenerationTime.Subtract(inventory.owner.world.now);
    }}
    public bool readyToRegenerate { get {
        if (inventory == null || inventory.owner == null || inventory.owner.world == null) return false;
        // Zero time left is not ready; only a strictly negative span counts.
        return timeLeftToRegenerate < TimeSpan.Zero;
    }}

    public override DEObjectData ToData() {
        DEObjectData data = base.ToData();
        data.SetDate("nextRegenerationTime", nextRegenerationTime);
        return data;
    }
    public override void Restore(DEObjectData data) {
        base.Restore(data);
        nextRegenerationTime = data.GetDate("nextRegenerationTime", DateTime.MinValue);
    }
    public override void OnEquip(DEObject_Structure owner)
    {
        ResetRegenerationTimer(owner);
    }
    public void ResetRegenerationTimer(DEObject_Structure owner)
    {
        // The owner must have a non-null world here, since its clock sets the deadline.
        nextRegenerationTime = owner.world.now.Add(timeToRegenerate);
    }
    public override void OnUnequip(DEObject_Structure structure)
    {
        base.OnUnequip(structure);

        if (structure is DEObject_UnitStorage)
        {
            DEObject_UnitStorage unitStorage = structure as DEObject_UnitStorage;
            // The size is re-read on every pass because entries are removed inside the loop.
            for (int i = 0; unitStorage.housedUnits != null && i < unitStorage.housedUnits.Size(); ++i)
            {
                if (unitStorage.housedUnits.GetAt(i).objectTypeId == objectTypeId)
                {
                    DEObject_Unit housedUnit = unitStorage.housedUnits.GetAt(i).obj;
                    if (housedUnit != null)
                    {
                        // The unit leaves the world only if the entry holds an object. The entry
                        // itself is removed either way.
                        housedUnit.RemoveFromWorld();
                    }
                    unitStorage.housedUnits.RemoveAt(i);
                    // Stepping back keeps the entry that shifted into slot i from being skipped.
                    // For example, two adjacent matching entries are both removed.
                    --i;
                }
            }
        }
    }

    /// <summary>
    /// Returns true at the first entry whose type matches this hero. A null unit list gives false.
    /// </summary>
    public bool StructureContainsUnit(DEObject_UnitStorage structure)
    {
        for (int i = 0; structure.housedUnits != null && i < structure.housedUnits.Size(); ++i)
        {
            if (structure.housedUnits.GetAt(i).objectTypeId == objectTypeId)
            {
                return true;
            }
        }
        return false;
    }

    public DECurrencyAmount CostToRegenerateNow()
    {
        // Zero or negative time left costs nothing. Otherwise the remaining time is passed in
        // hours, so 15 minutes becomes 0.25.
        if (timeLeftToRegenerate > TimeSpan.Zero)
        {
            return DECurrencyAmount.Create(DECurrencyType.Gold, DECurrencyCalculator.TimeToPremiumCurrency(timeLeftToRegenerate.TotalHours));
        }
        else
        {
            return DECurrencyAmount.ZeroGold;
        }
    }
}
public class DEItem_Hero_Biker : DEItem_Hero
{
    public override string itemTypeId { get { return "hero_biker"; } }
    public override Rarity rarity { get { return Rarity.Legendary; }}
    public override string objectTypeId { get { return "biker"; }}
    /// <summary>
    /// Thirty minutes.
    /// </summary>
    public override TimeSpan timeToRegenerate { get { return new TimeSpan(0, 30, 0); }}

    public override string iconPath { get { return "henchman_biker_icon@unitConceptsAtlas"; } }
	public override string bottomText { get { return UIText.Get("item_hero_biker_title"); } }
	/// <summary>
	/// Supplies the required mansion level for the description, here 6 from the base default.
	/// </summary>
	protected override string descriptionTextR1 { get { return requiredMansionLevel.ToString(); } }

    public override bool canBeDrawn { get { return false; } }

    public override bool bottomAlignIcon { get { return true; }}
}

public class DEItem_Hero_Celeste : DEItem_Hero
{
    /// <summary>
    /// Celeste raises the requirement from the default 6 to 9, and this value also flows into its
    /// description.
    /// </summary>
    public override int requiredMansionLevel { get { return 9; }}
    public override string itemTypeId { get { return "hero_celeste"; } }
    public override Rarity rarity { get { return Rarity.Legendary; }}
    public override string objectTypeId { get { return "celeste"; }}
    public override TimeSpan timeToRegenerate { get { return new TimeSpan(0, 30, 0); }}

    public override string iconPath { get { return "celeste_icon@unitConceptsAtlas"; } }
	public override string bottomText { get { return UIText.Get("celeste"); } }
	protected override string descriptionTextR1 { get { return requiredMansionLevel.ToString(); } }

    public override bool canBeDrawn { get { return false; } }

    public override bool bottomAlignIcon { get { return true; }}
}
