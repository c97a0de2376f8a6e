/*
 * Defines the concrete tiers of overtime, party-time, protection, speedup and party-ticket items
 * as chains of subclasses. Each tier inherits every property of the tier before it and overrides
 * only what changes, such as level, rarity, duration or draw settings. Each abstract family base
 * turns its duration into a localized short label for the title, description and bottom text,
 * choosing days, then hours, then minutes. Party-time items lengthen or shorten a unit storage's
 * party when equipped or unequipped, and their durations across an inventory can be summed.
 * Protection items add shield time to the game state when used.
 */
using System;
using UnityEngine;

/// <summary>
/// Level 1 uses a flat 0.025 speedup and cannot be drawn; every higher tier derives through level 2
/// and so gets the level-based formula instead.
/// </summary>
public class DEItem_Overtime_1 : DEItem_Overtime
{	
    public override string customBackgroundSprite { get { return "item_background_superrare"; } }
    public override DEItem.Rarity rarity { get { return DEItem.Rarity.SuperRare; } }
    public override int level { get { return 1; } }
    public override bool canBeDrawn { get { return false; } }

    public override float speedupPercentage { get { return 0.025f; } }
}

public class DEItem_Overtime_2 : DEItem_Overtime_1
{
    public override string customBackgroundSprite { get { return "item_background_legendary"; } }
    /// <summary>
    /// Level 3 inherits Epic from here, and level 4 and up are Legendary, while the legendary
    /// background sprite set here stays on every higher tier.
    /// </summary>
    public override DEItem.Rarity rarity { get { return DEItem.Rarity.Epic; } }
    public override int level { get { return 2; } }
    public override bool forgeCombinationUsesPreviousLevelItems { get { return true; } }
    /// <summary>
    /// Level 2 forges from four items of the previous level; level 3 sets three, and every higher
    /// tier inherits that count.
    /// </summary>
    public override int forgeCombinationUsesItemCount { get { return 4; } }
    /// <summary>
    /// Only level 2 is drawable: level 3 sets this back to false and every higher tier inherits it.
    /// </summary>
    public override bool canBeDrawn { get { return true; } }

    /// <summary>
    /// This reads the level of the actual subclass, so levels 3 to 16 get their percentage without
    /// overriding it. Level 2 gives 0.033325, level 3 gives 0.06665, and level 16 gives 15 *
    /// 0.033325 = 0.499875.
    /// </summary>
    public override float speedupPercentage { get { return (this.level - 1) * 0.033325f; } }
}

public class DEItem_Overtime_3 : DEItem_Overtime_2
{
    public override int level { get { return 3; } }
    public override bool forgeCombinationUsesPreviousLevelItems { get { return true; } }
    public override int forgeCombinationUsesItemCount { get { return 3; } }
    public override bool canBeDrawn { get { return false; } }
}

public class DEItem_Overtime_4 : DEItem_Overtime_3
{
    /// <summary>
    /// From here on, rarity, forge settings and draw eligibility stay fixed, and each tier changes
    /// only its level.
    /// </summary>
    public override DEItem.Rarity rarity { get { return DEItem.Rarity.Legendary; } }
    public override int level { get { return 4; } }
}

/// <summary>
/// Levels 5 to 16 differ from level 4 only in level, and each step raises the inherited speedup
/// percentage by 0.033325.
/// </summary>
public class DEItem_Overtime_5 : DEItem_Overtime_4
{
    public override int level { get { return 5; } }
}

public class DEItem_Overtime_6 : DEItem_Overtime_5
{
    public override int level { get { return 6; } }
}

public class DEItem_Overtime_7 : DEItem_Overtime_6
{
    public override int level { get { return 7; } }
}

public class DEItem_Overtime_8 : DEItem_Overtime_7
{
    public override int level { get { return 8; } }
}

public class DEItem_Overtime_9 : DEItem_Overtime_8
{
    public override int level { get { return 9; } }
}

public class DEItem_Overtime_10 : DEItem_Overtime_9
{
    public override int level { get { return 10; } }
}

public class DEItem_Overtime_11 : DEItem_Overtime_10
{
    public override int level { get { return 11; } }
}

public class DEItem_Overtime_12 : DEItem_Overtime_11
{
    public override int level { get { return 12; } }
}

public class DEItem_Overtime_13 : DEItem_Overtime_12
{
    public override int level { get { return 13; } }
}

public class DEItem_Overtime_14 : DEItem_Overtime_13
{
    public override int level { get { return 14; } }
}

public class DEItem_Overtime_15 : DEItem_Overtime_14
{
    public override int level { get { return 15; } }
}

public class DEItem_Overtime_16 : DEItem_Overtime_15
{
    public override int level { get { return 16; } }
}

/// <summary>
/// Every party-time tier shows the party ticket icon and is Common unless a tier overrides it. All
/// of its displayed text is built from additionalTime.
/// </summary>
public abstract class DEItem_PartyEnhance : DEItem
{
    public override DEItem.Rarity rarity { get { return DEItem.Rarity.Common; } }
    public abstract TimeSpan additionalTime { get; }
    public override string iconPath { get { return "icon_party_ticket@unitConcepts1Atlas"; } }
    public override bool isFullIcon { get { return false; } }
    public override string bottomText { get { return AdditionalTimeString(); } }

    /// <summary>
    /// The title and description pass the same short duration label as a format argument to their
    /// localized strings.
    /// </summary>
    public override string titleText { get { return Priralin.UIText.Get("item_party_enhance_title", AdditionalTimeString()); } }
    public override string descriptionText { get { return Priralin.UIText.Get("item_party_enhance_description", AdditionalTimeString()); } }
    /// <summary>
    /// The sell price is 15 cash per whole minute of additional time. The 1h tier sells for 60 * 15
    /// = 900 and the 365-day tier for 525600 * 15 = 7884000.
    /// </summary>
    public override DECurrencyAmount sellPrice { get { return DECurrencyAmount.Create(DECurrencyType.Cash, (int)additionalTime.TotalMinutes * 15, false); } }

    /// <summary>
    /// Picks the largest unit that reaches at least one and shows the truncated total in it. So 12
    /// hours reads as 12 hours, 24 hours as 1 day and 8760 hours as 365 days, while a mix such as
    /// 36 hours would read as 1 day. Durations below one minute log an error and return an empty
    /// string.
    /// </summary>
    public string AdditionalTimeString()
    {
        if (additionalTime.Days >= 1) return Priralin.UIText.Get("time_days_abbreviated", ((int)additionalTime.TotalDays).ToString());
        if (additionalTime.Hours >= 1) return Priralin.UIText.Get("time_hours_abbreviated", ((int)additionalTime.TotalHours).ToString());
        if (additionalTime.Minutes >= 1) return Priralin.UIText.Get("time_minutes_abbreviated", ((int)additionalTime.TotalMinutes).ToString());

        DEDebug.LogError("Unable to compute speedup string");
        return string.Empty;
    }

    public override void OnUnequip(DEObject_Structure structure)
    {
        // Shortens the party only while time is still left on it, so unequipping after the party
        // has ended changes nothing.
        if (structure != null && structure is DEObject_UnitStorage && ((structure as DEObject_UnitStorage).partyTimeLeft.TotalMinutes > 0))
        {
            (structure as DEObject_UnitStorage).ReducePartyTimeBy(additionalTime);
        }
    }

    public override void OnEquip(DEObject_Structure structure)
    {
        if (structure != null && structure is DEObject_UnitStorage)
        {
            // Passing the negated duration makes ReducePartyTimeBy lengthen the running party by
            // additionalTime. With no party going on, equipping changes nothing here.
            if ((structure as DEObject_UnitStorage).isThereAPartyGoingOn)
            {
                (structure as DEObject_UnitStorage).ReducePartyTimeBy(-additionalTime);
            }
        }
    }

    /// <summary>
    /// Sums the duration of every party-time item in the inventory and skips items of other types.
    /// A null or empty inventory yields TimeSpan.Zero, because the loop condition fails before any
    /// index is read. For example, a 1h and a 12h item give 13 hours.
    /// </summary>
    public static TimeSpan GetExtraPartyTime(DEInventory inventory)
    {
        TimeSpan total = TimeSpan.Zero;
        for (int i = 0; inventory != null && i < inventory.Count(); i++)
        {
            DEItem_PartyEnhance partyEnhance = inventory.GetByIndex(i) as DEItem_PartyEnhance;
            if (partyEnhance != null)
            {
                total = total.Add(partyEnhance.additionalTime);
            }
        }
        return total;
    }
}

public class DEItem_PartyEnhance_1h : DEItem_PartyEnhance
{
    /// <summary>
    /// The 1h tier is the root of the party-time chain: later tiers derive from it and override id,
    /// duration, level and rarity.
    /// </summary>
    public override Rarity rarity { get { return Rarity.Common;  } }
    public override string itemTypeId { get { return "party_enhance_1h"; } }
    public override TimeSpan additionalTime { get { return new TimeSpan(1, 0, 0); } }
    public override int level { get { return 1; } }
}

public class DEItem_PartyEnhance_2h : DEItem_PartyEnhance_1h
{
    public override Rarity rarity { get { return Rarity.Common; } }
    public override string itemTypeId { get { return "party_enhance_2h"; } }
    public override TimeSpan additionalTime { get { return new TimeSpan(2, 0, 0); } }
    public override int level { get { return 2; } }
}

public class DEItem_PartyEnhance_4h : DEItem_PartyEnhance_2h
{
    public override Rarity rarity { get { return Rarity.Rare; } }
    public override string itemTypeId { get { return "party_enhance_4h"; } }
    public override TimeSpan additionalTime { get { return new TimeSpan(4, 0, 0); } }
    /// <summary>
    /// The 4h tier sets a redraw probability of 0.5. The next tier sets -0.1, and the 12h, 1d and
    /// 365d tiers inherit that value.
    /// </summary>
    public override float redrawProbability { get { return 0.5f; } }
    public override int level { get { return 3; } }
}

public class DEItem_PartyEnhance_6h : DEItem_PartyEnhance_4h
{
    public override Rarity rarity { get { return Rarity.SuperRare; } }
    public override string itemTypeId { get { return "party_enhance_5h"; } }
    public override TimeSpan additionalTime { get { return new TimeSpan(5, 0, 0); } }
    public override float redrawProbability { get { return -0.1f; } }
    public override int level { get { return 4; } }
}

public class DEItem_PartyEnhance_12h : DEItem_PartyEnhance_6h
{
    public override Rarity rarity { get { return Rarity.Epic; } }
    public override string itemTypeId { get { return "party_enhance_12h"; } }
    public override TimeSpan additionalTime { get { return new TimeSpan(12, 0, 0); } }
    public override int level { get { return 5; } }
}

public class DEItem_PartyEnhance_1d : DEItem_PartyEnhance_12h
{
    public override Rarity rarity { get { return Rarity.Epic; } }
    public override string itemTypeId { get { return "party_enhance_1d"; } }
    public override TimeSpan additionalTime { get { return new TimeSpan(24, 0, 0); } }
    public override int level { get { return 6; } }
}

public class DEItem_PartyEnhance_365d : DEItem_PartyEnhance_1d
{
    public override Rarity rarity { get { return Rarity.Legendary; } }
    public override string itemTypeId { get { return "party_enhance_365d"; } }
    /// <summary>
    /// 8760 hours equals 365 days, so this tier's label is shown in days.
    /// </summary>
    public override TimeSpan additionalTime { get { return new TimeSpan(8760, 0, 0); } }
    public override int level { get { return 7; } }
}



/// <summary>
/// Protection tiers share the protection icon and a 0.5 redraw probability, which no tier below
/// overrides. Each tier sets only rarity, id, duration and level, plus draw eligibility on the 7d
/// and 14d tiers.
/// </summary>
public abstract class DEItem_Protection : DEItem
{
    public override string titleText { get { return Priralin.UIText.Get("item_protection_title", TimeToString()); } }
    public override string descriptionText { get { return Priralin.UIText.Get("item_protection_descr", TimeToString()); } }
    public override string iconPath { get { return "icon_protection@UI2Atlas"; } }
    public override bool isFullIcon { get { return false; } }
    public override string bottomText { get { return this.TimeToString(); } }

    public abstract TimeSpan time { get; }

    public string TimeToString()
    {
        // Uses the same days-then-hours-then-minutes choice as the other duration labels: 72 hours
        // reads as 3 days and 6 hours as 6 hours. Zero or sub-minute durations log an error and
        // return an empty string.
        if (time.Days >= 1) return Priralin.UIText.Get("time_days_abbreviated", ((int)time.TotalDays).ToString());
        if (time.Hours >= 1) return Priralin.UIText.Get("time_hours_abbreviated", ((int)time.TotalHours).ToString());
        if (time.Minutes >= 1) return Priralin.UIText.Get("time_minutes_abbreviated", ((int)time.TotalMinutes).ToString());

        DEDebug.LogError("Unable to compute speedup string");
        return string.Empty;
    }

    /// <summary>
    /// Each read builds a new delegate. It adds this tier's duration to the game state's shield
    /// time and reports success unconditionally; the message argument is not used.
    /// </summary>
    public override Func<DEGameState, DEObjectData, bool> useOnGameState
    {
        get
        {
            return delegate(DEGameState gameState, DEObjectData message)
            {
                gameState.AddShieldTime(time);
                return true;
            };
        }
    }

    public override float redrawProbability { get { return 0.5f; } }
}

public class DEItem_Protection_1h : DEItem_Protection
{
    public override Rarity rarity { get { return Rarity.Common; } }
    public override string itemTypeId { get { return "protection_1h"; } }
    public override TimeSpan time { get { return new TimeSpan(1, 0, 0); } }
    public override int level { get { return 1; } }
}
public class DEItem_Protection_3h : DEItem_Protection_1h
{
    public override Rarity rarity { get { return Rarity.Common; } }
    public override string itemTypeId { get { return "protection_3h"; } }
    public override TimeSpan time { get { return new TimeSpan(3, 0, 0); } }
    public override int level { get { return 2; } }
}
public class DEItem_Protection_6h : DEItem_Protection_3h
{
    public override Rarity rarity { get { return Rarity.Rare; } }
    public override string itemTypeId { get { return "protection_6h"; } }
    public override TimeSpan time { get { return new TimeSpan(6, 0, 0); } }
    public override int level { get { return 3; } }
}
public class DEItem_Protection_12h : DEItem_Protection_6h
{
    public override Rarity rarity { get { return Rarity.Rare; } }
    public override string itemTypeId { get { return "protection_12h"; } }
    public override TimeSpan time { get { return new TimeSpan(12, 0, 0); } }
    public override int level { get { return 4; } }
}
public class DEItem_Protection_1d : DEItem_Protection_12h
{
    public override Rarity rarity { get { return Rarity.SuperRare; } }
    public override string itemTypeId { get { return "protection_1d"; } }
    public override TimeSpan time { get { return new TimeSpan(24, 0, 0); } }
    public override int level { get { return 5; } }
}
public class DEItem_Protection_3d : DEItem_Protection_1d
{
    public override Rarity rarity { get { return Rarity.SuperRare; } }
    public override string itemTypeId { get { return "protection_3d"; } }
    public override TimeSpan time { get { return new TimeSpan(72, 0, 0); } }
    public override int level { get { return 6; } }
}
public class DEItem_Protection_7d : DEItem_Protection_3d
{
    public override Rarity rarity { get { return Rarity.Epic; } }
    public override string itemTypeId { get { return "protection_7d"; } }
    public override TimeSpan time { get { return new TimeSpan(168, 0, 0); } }
    /// <summary>
    /// Only the 7d tier turns drawing on. The 14d tier turns it off again, and lower tiers keep the
    /// base class setting.
    /// </summary>
    public override bool canBeDrawn { get { return true; } }
    public override int level { get { return 7; } }
}
public class DEItem_Protection_14d : DEItem_Protection_7d
{
    public override Rarity rarity { get { return Rarity.Legendary; } }
    public override string itemTypeId { get { return "protection_14d"; } }
    public override TimeSpan time { get { return new TimeSpan(336, 0, 0); } }
    public override bool canBeDrawn { get { return false; } }
    public override int level { get { return 8; } }
}
/// <summary>
/// Speedup tiers default to Common, which the 5, 10 and 15 minute tiers keep. Every tier shares the
/// speedup icon and the time-related background.
/// </summary>
public abstract class DEItem_Speedup : DEItem {

    public override Rarity rarity { get { return Rarity.Common; } }
    public abstract TimeSpan speedup { get; }
    public override string iconPath { get { return "icon_speedup@UI0Atlas"; } }
    public override bool isFullIcon { get { return false; } }
    public override string bottomText { get { return this.SpeedupToTime(); } }

    public override string titleText { get { return Priralin.UIText.Get("item_speedup_title", SpeedupToTime()); } }
    public override string descriptionText { get { return Priralin.UIText.Get("item_speedup_description", SpeedupToTime()); } }

    public override string customBackgroundSprite { get { return "item_background_timerelated"; } }

    /// <summary>
    /// 30 minutes reads as 30 minutes, 48 hours as 2 days and 96 hours as 4 days. A duration below
    /// one minute logs an error and yields an empty label.
    /// </summary>
    public string SpeedupToTime()
    {
        if (speedup.Days >= 1) return Priralin.UIText.Get("time_days_abbreviated", ((int)speedup.TotalDays).ToString());
        if (speedup.Hours >= 1) return Priralin.UIText.Get("time_hours_abbreviated", ((int)speedup.TotalHours).ToString());
        if (speedup.Minutes >= 1) return Priralin.UIText.Get("time_minutes_abbreviated", ((int)speedup.TotalMinutes).ToString());
        
        DEDebug.LogError("Unable to compute speedup string");
        return string.Empty;
    }
}

public class DEItem_Speedup_5M : DEItem_Speedup
{
    public override string itemTypeId { get { return "speedup_5m"; } }
    public override TimeSpan speedup { get { return new TimeSpan(0, 5, 0); } }
    public override int level { get { return 1; } }
}

public class DEItem_Speedup_10M : DEItem_Speedup_5M
{
    public override string itemTypeId { get { return "speedup_10m"; } }
    public override TimeSpan speedup { get { return new TimeSpan(0, 10, 0); } }
    public override int level { get { return 2; } }
}

public class DEItem_Speedup_15M : DEItem_Speedup_10M
{
    public override string itemTypeId { get { return "speedup_15m"; } }
    public override TimeSpan speedup { get { return new TimeSpan(0, 15, 0); } }
    public override int level { get { return 3; } }
}

public class DEItem_Speedup_30M : DEItem_Speedup_15M
{
    public override Rarity rarity { get { return Rarity.Rare; } }
    public override string itemTypeId { get { return "speedup_30m"; } }
    public override TimeSpan speedup { get { return new TimeSpan(0, 30, 0); } }
    public override int level { get { return 4; } }
}

public class DEItem_Speedup_1h : DEItem_Speedup_30M
{
    public override Rarity rarity { get { return Rarity.Rare; } }
    public override string itemTypeId { get { return "speedup_1h"; } }
    public override TimeSpan speedup { get { return new TimeSpan(1, 0, 0); } }
    /// <summary>
    /// The 1h tier sets a redraw probability of 0.5; the tiers below it inherit the base class
    /// value.
    /// </summary>
    public override float redrawProbability { get { return 0.5f; ; } }
    public override int level { get { return 5; } }
}

public class DEItem_Speedup_2h : DEItem_Speedup_1h
{
    public override Rarity rarity { get { return Rarity.Rare; } }
    public override string itemTypeId { get { return "speedup_2h"; } }
    public override TimeSpan speedup { get { return new TimeSpan(2, 0, 0); } }
    /// <summary>
    /// The 6h through 4d tiers inherit this -0.1 redraw probability.
    /// </summary>
    public override float redrawProbability { get { return -0.1f; ; } }
    public override int level { get { return 6; } }
}

public class DEItem_Speedup_6h : DEItem_Speedup_2h
{
    public override Rarity rarity { get { return Rarity.SuperRare; } }
    public override string itemTypeId { get { return "speedup_6h"; } }
    public override TimeSpan speedup { get { return new TimeSpan(6, 0, 0); } }
    public override int level { get { return 7; } }
}

public class DEItem_Speedup_12h : DEItem_Speedup_6h
{
    public override Rarity rarity { get { return Rarity.SuperRare; } }
    public override string itemTypeId { get { return "speedup_12h"; } }
    public override TimeSpan speedup { get { return new TimeSpan(12, 0, 0); } }
    public override int level { get { return 8; } }
}

public class DEItem_Speedup_1d : DEItem_Speedup_12h
{
    public override Rarity rarity { get { return Rarity.Epic; } }
    public override string itemTypeId { get { return "speedup_1d"; } }
    public override TimeSpan speedup { get { return new TimeSpan(24, 0, 0); } }
    public override int level { get { return 9; } }
}

public class DEItem_Speedup_2d : DEItem_Speedup_1d
{
    public override Rarity rarity { get { return Rarity.Epic; } }
    public override string itemTypeId { get { return "speedup_2d"; } }
    public override TimeSpan speedup { get { return new TimeSpan(48, 0, 0); } }
    public override int level { get { return 10; } }
}

public class DEItem_Speedup_4d : DEItem_Speedup_2d
{
    public override Rarity rarity { get { return Rarity.Legendary; } }
    public override string itemTypeId { get { return "speedup_4d"; } }
    public override TimeSpan speedup { get { return new TimeSpan(96, 0, 0); } }
    public override int level { get { return 11; } }
}

/// <summary>
/// This class shows the same party ticket icon but does not derive from DEItem_PartyEnhance. So
/// GetExtraPartyTime skips it, and the party equip hooks do not apply to it.
/// </summary>
public class DEItem_ThrowParty : DEItem
{
    public override string itemTypeId { get { return "throw_party"; } }
    public override Rarity rarity { get { return Rarity.Common; } }
    public override string iconPath { get { return "icon_party_ticket@unitConcepts1Atlas"; } }
	public override bool isFullIcon { get { return false; } }
	public override string bottomText { get { return Priralin.UIText.Get("single"); } }
    public override int level { get { return 1; } }

    public override string customBackgroundSprite { get { return "item_background_legendary"; } }
}
