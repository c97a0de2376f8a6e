/*
 * Defines the abstract base for every inventory item and a static registry that maps each item's
 * itemTypeId string to a factory building a fresh instance of its subclass. The static constructor
 * fills that registry once, before any other static member runs. Lookups (FromItemTypeId,
 * FromData, CreateOneOfEachType, CreateRandom) build new instances from it, and ToData/Restore
 * carry an item's id and inventoryId through DEObjectData. Forging recipes come from
 * ItemsToFormThis, which either walks the subclass chain for previous-level copies or draws a
 * repeatable random set from lower-scored items. RarityScore and the recipe builder share two
 * lock-guarded caches keyed by itemTypeId.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Win81Compatibility;

/// <summary>
/// Subclasses supply itemTypeId, rarity, iconPath and level and override the virtual defaults
/// below. RegisterItemType requires each registered subclass to have a public parameterless
/// constructor. RarityScore and the previous-level forge algorithm both walk a subclass's base
/// types, so the inheritance chain itself carries meaning for scoring and forging.
/// </summary>
public abstract class DEItem
{
	/// <summary>
	/// The declaration order fixes the integer values, Common = 0 through Notorious = 5.
	/// RarityScore multiplies that value by 10, so reordering or inserting members changes every
	/// score and the forge prerequisites that are computed from those scores.
	/// </summary>
	public enum Rarity
	{
		Common,
		Rare,
		SuperRare,
		Epic,
		Legendary,
		Notorious
	}

	/// <summary>
	/// Written by ToData and read back by Restore under the key "inventoryId". Nothing else in this
	/// class assigns it.
	/// </summary>
	public long inventoryId;

	public DEInventory inventory;

	/// <summary>
	/// Keyed by itemTypeId and filled only by RegisterItemType during the static constructor. Each
	/// value creates a new instance on every call, so callers never share item objects through this
	/// map.
	/// </summary>
	private static Dictionary<string, Func<DEItem>> factoryMethods;

	/// <summary>
	/// Cache of RarityScore results keyed by itemTypeId. It is only read and written while locked
	/// on itself.
	/// </summary>
	private static Dictionary<string, int> _scores;

	/// <summary>
	/// Cache of computed forge prerequisites keyed by itemTypeId, filled lazily by
	/// ItemsToFormThis_Default under a lock on the dictionary itself. Custom combinations never
	/// enter it.
	/// </summary>
	private static Dictionary<string, Priralin.ImmutableList<DEItem>> prerequisites;

	protected DEItem()
	{
	}

	/// <summary>
	/// Must be unique among registered types, because it keys all three static dictionaries and the
	/// serialized data. RegisterItemType reads it from a freshly constructed instance, so it has to
	/// be available straight after construction.
	/// </summary>
	public abstract string itemTypeId { get; }

	public virtual int additionalPowerGiven
	{
		get
		{
			return 0;
		}
	}

	public virtual bool isFullIcon
	{
		get
		{
			return true;
		}
	}

	public virtual bool bottomAlignIcon
	{
		get
		{
			return false;
		}
	}

	public virtual string bottomText
	{
		get
		{
			return null;
		}
	}

	public abstract DEItem.Rarity rarity { get; }

	public abstract string iconPath { get; }

	/// <summary>
	/// Builds the localization key "item_" + itemTypeId + "_title" and passes titleTextR1 and
	/// titleTextR2 as the two format arguments. For an id "abc", the key is "item_abc_title".
	/// </summary>
	public virtual string titleText
	{
		get
		{
			return Priralin.UIText.Get("item_" + this.itemTypeId + "_title", new object[]
			{
				this.titleTextR1,
				this.titleTextR2
			});
		}
	}

	/// <summary>
	/// Empty by default. Subclasses override this and titleTextR2 to fill placeholders in the
	/// localized title.
	/// </summary>
	protected virtual string titleTextR1
	{
		get
		{
			return string.Empty;
		}
	}

	protected virtual string titleTextR2
	{
		get
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// Same pattern as titleText with the "_descr" suffix, using descriptionTextR1 and
	/// descriptionTextR2 as arguments.
	/// </summary>
	public virtual string descriptionText
	{
		get
		{
			return Priralin.UIText.Get("item_" + this.itemTypeId + "_descr", new object[]
			{
				this.descriptionTextR1,
				this.descriptionTextR2
			});
		}
	}

	public virtual string customBackgroundSprite
	{
		get
		{
			return null;
		}
	}

	public virtual string additionalIconControl
	{
		get
		{
			return null;
		}
	}

	protected virtual string descriptionTextR1
	{
		get
		{
			return string.Empty;
		}
	}

	protected virtual string descriptionTextR2
	{
		get
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// Number of random picks made by ItemsToFormThis_Default. The candidate pool is capped at 10
	/// and each pick removes one entry, so values above the pool size simply return fewer items.
	/// </summary>
	protected virtual int numberOfCardsToForgeThis
	{
		get
		{
			return 3;
		}
	}

	/// <summary>
	/// When true, ItemsToFormThis first tries the previous-level algorithm that walks base types,
	/// and falls back to the default algorithm if that returns null.
	/// </summary>
	public virtual bool forgeCombinationUsesPreviousLevelItems
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Number of entries the previous-level algorithm produces. It is not used by the default
	/// algorithm, which uses numberOfCardsToForgeThis instead.
	/// </summary>
	public virtual int forgeCombinationUsesItemCount
	{
		get
		{
			return 3;
		}
	}

	/// <summary>
	/// Used only to sort the result of the previous-level forge algorithm in ascending order.
	/// </summary>
	abstract public int level { get; }

	public virtual DECurrencyAmount sellPrice
	{
		get
		{
			return DECurrencyAmount.Invalid;
		}
	}

	public virtual float goldRedrawProbability
	{
		get
		{
			return -0.1f;
		}
	}

	public virtual float redrawProbability
	{
		get
		{
			return -0.1f;
		}
	}

	/// <summary>
	/// Static, so it is one counter for the whole process, set to 0 in the static constructor.
	/// </summary>
	public static int purchasedItemsThisSession;

	public virtual DECurrencyAmount cost
	{
		get
		{
			return DECurrencyAmount.ZeroGold;
		}
	}

	public virtual Func<DEGameState, DEObjectData, bool> useOnGameState
	{
		get
		{
			return null;
		}
	}

	/// <summary>
	/// False removes the type from the candidates that ItemsToFormThis_Default draws prerequisites
	/// from.
	/// </summary>
	public virtual bool canBeDrawn
	{
		get
		{
			return true;
		}
	}

	public virtual bool canBeSent
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// True also removes the type from forge prerequisite candidates, even when it can be drawn.
	/// </summary>
	public virtual bool removeFromForgePreReqs
	{
		get
		{
			return false;
		}
	}

	public virtual bool IsDrawableAtMansionLevel(int mansionLevel)
	{
		return true;
	}

	/// <summary>
	/// CreateOneOfEachType skips types that return false. That excludes them from CreateRandom and
	/// from forge prerequisite candidates.
	/// </summary>
	public virtual bool isAvailable
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Produces one line per registered type: its itemTypeId, a tab, then the ids of
	/// ItemsToFormThis joined by ", ". Three prerequisites x, y, z would give "abc\tx, y, z\n".
	/// Calling ItemsToFormThis for every type also fills the prerequisites cache as a side effect.
	/// </summary>
	public static string RequirementsString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		foreach (KeyValuePair<string, Func<DEItem>> keyValuePair in DEItem.factoryMethods)
		{
			// Builds a fresh instance per registered type, so any instance-dependent override of
			// ItemsToFormThis is evaluated on a new object.
			DEItem deitem = keyValuePair.Value();
			Priralin.ImmutableList<DEItem> targetItems = deitem.ItemsToFormThis();
			stringBuilder.Append(deitem.itemTypeId + "\t");
			// ItemsToFormThis is virtual, so an override may return null or an empty list. In that
			// case the line holds only the id and the tab.
			if (targetItems != null && targetItems.Count > 0)
			{
				for (int i = 0; i < targetItems.Count; i++)
				{
					stringBuilder.Append(targetItems[i].itemTypeId);
					// Adds the separator only between entries, never after the last one.
					if (i < targetItems.Count - 1)
					{
						stringBuilder.Append(", ");
					}
				}
			}
			stringBuilder.Append("\n");
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// No-op hooks for subclasses that react to being attached to or detached from a structure.
	/// </summary>
	public virtual void OnEquip(DEObject_Structure structure)
	{
	}

	public virtual void OnUnequip(DEObject_Structure structure)
	{
	}

	/// <summary>
	/// Runs once, before the first static member access or instance creation. The three
	/// dictionaries must be created before the RegisterItemType calls, because each registration
	/// writes into factoryMethods. A duplicate itemTypeId logs an error, and the first registration
	/// keeps the key.
	/// </summary>
	static DEItem()
	{
		DEItem.purchasedItemsThisSession = 0;
		DEItem.factoryMethods = new Dictionary<string, Func<DEItem>>();
		DEItem._scores = new Dictionary<string, int>();
		DEItem.prerequisites = new Dictionary<string, Priralin.ImmutableList<DEItem>>();
		// Each registration constructs one instance of its type just to read itemTypeId. Any
		// subclass constructor work therefore runs here, during static initialization.
		DEItem.RegisterItemType<DEItem_BuilderDefense_1>();
		DEItem.RegisterItemType<DEItem_BuilderDefense_2>();
		DEItem.RegisterItemType<DEItem_BuilderDefense_3>();
		DEItem.RegisterItemType<DEItem_BuilderDefense_4>();
		DEItem.RegisterItemType<DEItem_BuilderDefense_5>();
		DEItem.RegisterItemType<DEItem_BuilderDefense_6>();
		DEItem.RegisterItemType<DEItem_BuilderDefense_7>();
		DEItem.RegisterItemType<DEItem_BuilderDefense_8>();
		DEItem.RegisterItemType<DEItem_BuilderDefense_9>();
		DEItem.RegisterItemType<DEItem_BuilderDefense_10>();
		DEItem.RegisterItemType<DEItem_BuilderDefense_11>();
		DEItem.RegisterItemType<DEItem_BuilderDefense_12>();
		DEItem.RegisterItemType<DEItem_Speedup_5M>();
		DEItem.RegisterItemType<DEItem_Speedup_10M>();
		DEItem.RegisterItemType<DEItem_Speedup_15M>();
		DEItem.RegisterItemType<DEItem_Speedup_30M>();
		DEItem.RegisterItemType<DEItem_Speedup_1h>();
		DEItem.RegisterItemType<DEItem_Speedup_2h>();
		DEItem.RegisterItemType<DEItem_Speedup_6h>();
		DEItem.RegisterItemType<DEItem_Speedup_12h>();
		DEItem.RegisterItemType<DEItem_Speedup_1d>();
		DEItem.RegisterItemType<DEItem_Speedup_2d>();
		DEItem.RegisterItemType<DEItem_Speedup_4d>();
		DEItem.RegisterItemType<DEItem_Cash_1000>();
		DEItem.RegisterItemType<DEItem_Cash_10000>();
		DEItem.RegisterItemType<DEItem_Cash_100000>();
		DEItem.RegisterItemType<DEItem_Cash_1000000>();
		DEItem.RegisterItemType<DEItem_Cash_4000000>();
		DEItem.RegisterItemType<DEItem_BadBlue_1000>();
		DEItem.RegisterItemType<DEItem_BadBlue_5000>();
		DEItem.RegisterItemType<DEItem_BadBlue_10000>();
		DEItem.RegisterItemType<DEItem_BadBlue_50000>();
		DEItem.RegisterItemType<DEItem_BadBlue_150000>();
		DEItem.RegisterItemType<DEItem_BadBlue_200000>();
		DEItem.RegisterItemType<DEItem_Gold_1>();
		DEItem.RegisterItemType<DEItem_Gold_2>();
		DEItem.RegisterItemType<DEItem_Gold_5>();
		DEItem.RegisterItemType<DEItem_Gold_20>();
		DEItem.RegisterItemType<DEItem_Gold_100>();
		DEItem.RegisterItemType<DEItem_Gold_500>();
		DEItem.RegisterItemType<DEItem_Gold_1000>();
		DEItem.RegisterItemType<DEItem_Gold_1250>();
		DEItem.RegisterItemType<DEItem_CloakEnhance_1h>();
		DEItem.RegisterItemType<DEItem_CloakEnhance_6h>();
		DEItem.RegisterItemType<DEItem_CloakEnhance_12h>();
		DEItem.RegisterItemType<DEItem_CloakEnhance_2d>();
		DEItem.RegisterItemType<DEItem_CloakEnhance_4d>();
		DEItem.RegisterItemType<DEItem_CloakEnhance_365d>();
		DEItem.RegisterItemType<DEItem_PartyEnhance_1h>();
		DEItem.RegisterItemType<DEItem_PartyEnhance_2h>();
		DEItem.RegisterItemType<DEItem_PartyEnhance_4h>();
		DEItem.RegisterItemType<DEItem_PartyEnhance_6h>();
		DEItem.RegisterItemType<DEItem_PartyEnhance_12h>();
		DEItem.RegisterItemType<DEItem_PartyEnhance_1d>();
		DEItem.RegisterItemType<DEItem_PartyEnhance_365d>();
		DEItem.RegisterItemType<DEItem_ThrowParty>();
		DEItem.RegisterItemType<DEItem_ThrowPartyEverywhere>();
		DEItem.RegisterItemType<DEItem_Cloak>();
		DEItem.RegisterItemType<DEItem_CloakAll>();
		DEItem.RegisterItemType<DEItem_Protection_1h>();
		DEItem.RegisterItemType<DEItem_Protection_3h>();
		DEItem.RegisterItemType<DEItem_Protection_6h>();
		DEItem.RegisterItemType<DEItem_Protection_12h>();
		DEItem.RegisterItemType<DEItem_Protection_1d>();
		DEItem.RegisterItemType<DEItem_Protection_3d>();
		DEItem.RegisterItemType<DEItem_Protection_7d>();
		DEItem.RegisterItemType<DEItem_Protection_14d>();
		DEItem.RegisterItemType<DEItem_Fortify_1>();
		DEItem.RegisterItemType<DEItem_Fortify_2>();
		DEItem.RegisterItemType<DEItem_Fortify_3>();
		DEItem.RegisterItemType<DEItem_Fortify_4>();
		DEItem.RegisterItemType<DEItem_Fortify_5>();
		DEItem.RegisterItemType<DEItem_Fortify_6>();
		DEItem.RegisterItemType<DEItem_Fortify_7>();
		DEItem.RegisterItemType<DEItem_Fortify_8>();
		DEItem.RegisterItemType<DEItem_Fortify_9>();
		DEItem.RegisterItemType<DEItem_Fortify_10>();
		DEItem.RegisterItemType<DEItem_Fortify_11>();
		DEItem.RegisterItemType<DEItem_Fortify_12>();
		DEItem.RegisterItemType<DEItem_Fortify_13>();
		DEItem.RegisterItemType<DEItem_Fortify_14>();
		DEItem.RegisterItemType<DEItem_Fortify_15>();
		DEItem.RegisterItemType<DEItem_Fortify_16>();
		DEItem.RegisterItemType<DEItem_Fortify_17>();
		DEItem.RegisterItemType<DEItem_Fortify_18>();
		DEItem.RegisterItemType<DEItem_Fortify_19>();
		DEItem.RegisterItemType<DEItem_OvercrowdedPrison_1>();
		DEItem.RegisterItemType<DEItem_OvercrowdedPrison_2>();
		DEItem.RegisterItemType<DEItem_OvercrowdedPrison_3>();
		DEItem.RegisterItemType<DEItem_OvercrowdedPrison_4>();
		DEItem.RegisterItemType<DEItem_OvercrowdedPrison_5>();
		DEItem.RegisterItemType<DEItem_OvercrowdedPrison_6>();
		DEItem.RegisterItemType<DEItem_OvercrowdedPrison_7>();
		DEItem.RegisterItemType<DEItem_OvercrowdedPrison_8>();
		DEItem.RegisterItemType<DEItem_OvercrowdedPrison_9>();
		DEItem.RegisterItemType<DEItem_OvercrowdedPrison_10>();
		DEItem.RegisterItemType<DEItem_OvercrowdedPrison_11>();
		DEItem.RegisterItemType<DEItem_OvercrowdedPrison_12>();
		DEItem.RegisterItemType<DEItem_OvercrowdedPrison_13>();
		DEItem.RegisterItemType<DEItem_OvercrowdedPrison_14>();
		DEItem.RegisterItemType<DEItem_OvercrowdedPrison_15>();
		DEItem.RegisterItemType<DEItem_OvercrowdedPrison_16>();
		DEItem.RegisterItemType<DEItem_InsideAgent_1>();
		DEItem.RegisterItemType<DEItem_InsideAgent_2>();
		DEItem.RegisterItemType<DEItem_InsideAgent_3>();
		DEItem.RegisterItemType<DEItem_InsideAgent_4>();
		DEItem.RegisterItemType<DEItem_InsideAgent_5>();
		DEItem.RegisterItemType<DEItem_InsideAgent_6>();
		DEItem.RegisterItemType<DEItem_InsideAgent_7>();
		DEItem.RegisterItemType<DEItem_InsideAgent_8>();
		DEItem.RegisterItemType<DEItem_InsideAgent_9>();
		DEItem.RegisterItemType<DEItem_InsideAgent_10>();
		DEItem.RegisterItemType<DEItem_InsideAgent_11>();
		DEItem.RegisterItemType<DEItem_InsideAgent_12>();
		DEItem.RegisterItemType<DEItem_InsideAgent_13>();
		DEItem.RegisterItemType<DEItem_InsideAgent_14>();
		DEItem.RegisterItemType<DEItem_InsideAgent_15>();
		DEItem.RegisterItemType<DEItem_InsideAgent_16>();
		DEItem.RegisterItemType<DEItem_Counterintelligence_1>();
		DEItem.RegisterItemType<DEItem_Counterintelligence_2>();
		DEItem.RegisterItemType<DEItem_Counterintelligence_3>();
		DEItem.RegisterItemType<DEItem_Counterintelligence_4>();
		DEItem.RegisterItemType<DEItem_Counterintelligence_5>();
		DEItem.RegisterItemType<DEItem_Counterintelligence_6>();
		DEItem.RegisterItemType<DEItem_Counterintelligence_7>();
		DEItem.RegisterItemType<DEItem_Counterintelligence_8>();
		DEItem.RegisterItemType<DEItem_Counterintelligence_9>();
		DEItem.RegisterItemType<DEItem_Counterintelligence_10>();
		DEItem.RegisterItemType<DEItem_Counterintelligence_11>();
		DEItem.RegisterItemType<DEItem_Counterintelligence_12>();
		DEItem.RegisterItemType<DEItem_Counterintelligence_13>();
		DEItem.RegisterItemType<DEItem_Key_Iron>();
		DEItem.RegisterItemType<DEItem_Key_Silver>();
		DEItem.RegisterItemType<DEItem_Key_Gold>();
		DEItem.RegisterItemType<DEItem_Hero_Biker>();
		DEItem.RegisterItemType<DEItem_Hero_Celeste>();
		DEItem.RegisterItemType<DEItem_Hero_Jessie>();
		DEItem.RegisterItemType<DEItem_Hero_Sylvester>();
		DEItem.RegisterItemType<DEItem_Bully>();
		DEItem.RegisterItemType<DEItem_Bully_Specific>();
		DEItem.RegisterItemType<DEItem_Courier>();
		DEItem.RegisterItemType<DEItem_CelebrityHost_1>();
		DEItem.RegisterItemType<DEItem_CelebrityHost_2>();
		DEItem.RegisterItemType<DEItem_CelebrityHost_3>();
		DEItem.RegisterItemType<DEItem_CelebrityHost_4>();
		DEItem.RegisterItemType<DEItem_CelebrityHost_5>();
		DEItem.RegisterItemType<DEItem_CelebrityHost_6>();
		DEItem.RegisterItemType<DEItem_CelebrityHost_7>();
		DEItem.RegisterItemType<DEItem_CelebrityHost_8>();
		DEItem.RegisterItemType<DEItem_CelebrityHost_9>();
		DEItem.RegisterItemType<DEItem_CelebrityHost_10>();
		DEItem.RegisterItemType<DEItem_CelebrityHost_11>();
		DEItem.RegisterItemType<DEItem_CelebrityHost_12>();
		DEItem.RegisterItemType<DEItem_CelebrityHost_13>();
		DEItem.RegisterItemType<DEItem_CelebrityHost_14>();
		DEItem.RegisterItemType<DEItem_CelebrityHost_15>();
		DEItem.RegisterItemType<DEItem_CelebrityHost_16>();
		DEItem.RegisterItemType<DEItem_CelebrityHost_17>();
		DEItem.RegisterItemType<DEItem_CelebrityHost_18>();
		DEItem.RegisterItemType<DEItem_Chemist_1>();
		DEItem.RegisterItemType<DEItem_Chemist_2>();
		DEItem.RegisterItemType<DEItem_Chemist_3>();
		DEItem.RegisterItemType<DEItem_Chemist_4>();
		DEItem.RegisterItemType<DEItem_Chemist_5>();
		DEItem.RegisterItemType<DEItem_Chemist_6>();
		DEItem.RegisterItemType<DEItem_Chemist_7>();
		DEItem.RegisterItemType<DEItem_Chemist_8>();
		DEItem.RegisterItemType<DEItem_Chemist_9>();
		DEItem.RegisterItemType<DEItem_Chemist_10>();
		DEItem.RegisterItemType<DEItem_Chemist_11>();
		DEItem.RegisterItemType<DEItem_Chemist_12>();
		DEItem.RegisterItemType<DEItem_MassSquatting_1>();
		DEItem.RegisterItemType<DEItem_MassSquatting_2>();
		DEItem.RegisterItemType<DEItem_MassSquatting_3>();
		DEItem.RegisterItemType<DEItem_MassSquatting_4>();
		DEItem.RegisterItemType<DEItem_MassSquatting_5>();
		DEItem.RegisterItemType<DEItem_MassSquatting_6>();
		DEItem.RegisterItemType<DEItem_MassSquatting_7>();
		DEItem.RegisterItemType<DEItem_MassSquatting_8>();
		DEItem.RegisterItemType<DEItem_MassSquatting_9>();
		DEItem.RegisterItemType<DEItem_MassSquatting_10>();
		DEItem.RegisterItemType<DEItem_MassSquatting_11>();
		DEItem.RegisterItemType<DEItem_MassSquatting_12>();
		DEItem.RegisterItemType<DEItem_MassSquatting_13>();
		DEItem.RegisterItemType<DEItem_MassSquatting_14>();
		DEItem.RegisterItemType<DEItem_MassSquatting_15>();
		DEItem.RegisterItemType<DEItem_MassSquatting_16>();
		DEItem.RegisterItemType<DEItem_MassSquatting_17>();
		DEItem.RegisterItemType<DEItem_MassSquatting_18>();
		DEItem.RegisterItemType<DEItem_MassSquatting_19>();
		DEItem.RegisterItemType<DEItem_MassSquatting_20>();
		DEItem.RegisterItemType<DEItem_MassSquatting_21>();
		DEItem.RegisterItemType<DEItem_MassSquatting_22>();
		DEItem.RegisterItemType<DEItem_MassSquatting_23>();
		DEItem.RegisterItemType<DEItem_MassSquatting_24>();
		DEItem.RegisterItemType<DEItem_MassSquatting_25>();
		DEItem.RegisterItemType<DEItem_MassSquatting_26>();
		DEItem.RegisterItemType<DEItem_MassSquatting_27>();
		DEItem.RegisterItemType<DEItem_MassSquatting_28>();
		DEItem.RegisterItemType<DEItem_MassSquatting_29>();
		DEItem.RegisterItemType<DEItem_MassSquatting_30>();
		DEItem.RegisterItemType<DEItem_NeighborhoodWatch_1>();
		DEItem.RegisterItemType<DEItem_NeighborhoodWatch_2>();
		DEItem.RegisterItemType<DEItem_NeighborhoodWatch_3>();
		DEItem.RegisterItemType<DEItem_NeighborhoodWatch_4>();
		DEItem.RegisterItemType<DEItem_NeighborhoodWatch_5>();
		DEItem.RegisterItemType<DEItem_NeighborhoodWatch_6>();
		DEItem.RegisterItemType<DEItem_NeighborhoodWatch_7>();
		DEItem.RegisterItemType<DEItem_NeighborhoodWatch_30>();
		DEItem.RegisterItemType<DEItem_BailUnit_CarBomb_1>();
		DEItem.RegisterItemType<DEItem_BailUnit_CarBomb_2>();
		DEItem.RegisterItemType<DEItem_BailUnit_CarBomb_3>();
		DEItem.RegisterItemType<DEItem_BailUnit_CarBomb_4>();
		DEItem.RegisterItemType<DEItem_BailUnit_CarBomb_5>();
		DEItem.RegisterItemType<DEItem_BailUnit_CarBomb_6>();
		DEItem.RegisterItemType<DEItem_BailUnit_RamRaider_1>();
		DEItem.RegisterItemType<DEItem_BailUnit_RamRaider_2>();
		DEItem.RegisterItemType<DEItem_BailUnit_RamRaider_3>();
		DEItem.RegisterItemType<DEItem_BailUnit_RamRaider_4>();
		DEItem.RegisterItemType<DEItem_BailUnit_RamRaider_5>();
		DEItem.RegisterItemType<DEItem_BailUnit_RamRaider_6>();
		DEItem.RegisterItemType<DEItem_BailUnit_MrMalicious_1>();
		DEItem.RegisterItemType<DEItem_BailUnit_MrMalicious_2>();
		DEItem.RegisterItemType<DEItem_BailUnit_MrMalicious_3>();
		DEItem.RegisterItemType<DEItem_BailUnit_MrMalicious_4>();
		DEItem.RegisterItemType<DEItem_BailUnit_MrMalicious_5>();
		DEItem.RegisterItemType<DEItem_BailUnit_MrMalicious_6>();
		DEItem.RegisterItemType<DEItem_BailUnit_Sniper_1>();
		DEItem.RegisterItemType<DEItem_BailUnit_Sniper_2>();
		DEItem.RegisterItemType<DEItem_BailUnit_Sniper_3>();
		DEItem.RegisterItemType<DEItem_BailUnit_Sniper_4>();
		DEItem.RegisterItemType<DEItem_BailUnit_Sniper_5>();
		DEItem.RegisterItemType<DEItem_BailUnit_Sniper_6>();
		DEItem.RegisterItemType<DEItem_BailUnit_DerHammer_1>();
		DEItem.RegisterItemType<DEItem_BailUnit_DerHammer_2>();
		DEItem.RegisterItemType<DEItem_BailUnit_DerHammer_3>();
		DEItem.RegisterItemType<DEItem_BailUnit_DerHammer_4>();
		DEItem.RegisterItemType<DEItem_BailUnit_DerHammer_5>();
		DEItem.RegisterItemType<DEItem_BailUnit_DerHammer_6>();
		DEItem.RegisterItemType<DEItem_BailUnit_Nurse_1>();
		DEItem.RegisterItemType<DEItem_BailUnit_Nurse_2>();
		DEItem.RegisterItemType<DEItem_BailUnit_Nurse_3>();
		DEItem.RegisterItemType<DEItem_BailUnit_Nurse_4>();
		DEItem.RegisterItemType<DEItem_BailUnit_Nurse_5>();
		DEItem.RegisterItemType<DEItem_BailUnit_Nurse_6>();
		DEItem.RegisterItemType<DEItem_HeroWeapon_BadBluePellets_1>();
		DEItem.RegisterItemType<DEItem_HeroWeapon_BadBluePellets_2>();
		DEItem.RegisterItemType<DEItem_HeroWeapon_BadBluePellets_3>();
		DEItem.RegisterItemType<DEItem_HeroWeapon_BadBluePellets_4>();
		DEItem.RegisterItemType<DEItem_HeroWeapon_BadBluePellets_5>();
		DEItem.RegisterItemType<DEItem_HeroWeapon_BadBluePellets_6>();
		DEItem.RegisterItemType<DEItem_HeroWeapon_ArmorPiercingPellets_1>();
		DEItem.RegisterItemType<DEItem_HeroWeapon_ArmorPiercingPellets_2>();
		DEItem.RegisterItemType<DEItem_HeroWeapon_ArmorPiercingPellets_3>();
		DEItem.RegisterItemType<DEItem_HeroWeapon_ArmorPiercingPellets_4>();
		DEItem.RegisterItemType<DEItem_HeroWeapon_ArmorPiercingPellets_5>();
		DEItem.RegisterItemType<DEItem_HeroWeapon_ArmorPiercingPellets_6>();
		DEItem.RegisterItemType<DEItem_HeroWeapon_Muramasa_1>();
		DEItem.RegisterItemType<DEItem_HeroWeapon_Muramasa_2>();
		DEItem.RegisterItemType<DEItem_HeroWeapon_Muramasa_3>();
		DEItem.RegisterItemType<DEItem_HeroWeapon_Muramasa_4>();
		DEItem.RegisterItemType<DEItem_HeroWeapon_Muramasa_5>();
		DEItem.RegisterItemType<DEItem_HeroWeapon_Muramasa_6>();
		DEItem.RegisterItemType<DEItem_HeroWeapon_Masamune_1>();
		DEItem.RegisterItemType<DEItem_HeroWeapon_Masamune_2>();
		DEItem.RegisterItemType<DEItem_HeroWeapon_Masamune_3>();
		DEItem.RegisterItemType<DEItem_HeroWeapon_Masamune_4>();
		DEItem.RegisterItemType<DEItem_HeroWeapon_Masamune_5>();
		DEItem.RegisterItemType<DEItem_HeroWeapon_Masamune_6>();
		DEItem.RegisterItemType<DEItem_ConvertDefendingUnits_Sniper_1>();
		DEItem.RegisterItemType<DEItem_ConvertDefendingUnits_Sniper_2>();
		DEItem.RegisterItemType<DEItem_ConvertDefendingUnits_Sniper_3>();
		DEItem.RegisterItemType<DEItem_ConvertDefendingUnits_Sniper_4>();
		DEItem.RegisterItemType<DEItem_ConvertDefendingUnits_Sniper_5>();
		DEItem.RegisterItemType<DEItem_ConvertDefendingUnits_Sniper_6>();
		DEItem.RegisterItemType<DEItem_ConvertDefendingUnits_Hustler_1>();
		DEItem.RegisterItemType<DEItem_ConvertDefendingUnits_Hustler_2>();
		DEItem.RegisterItemType<DEItem_ConvertDefendingUnits_Hustler_3>();
		DEItem.RegisterItemType<DEItem_ConvertDefendingUnits_Hustler_4>();
		DEItem.RegisterItemType<DEItem_ConvertDefendingUnits_Hustler_5>();
		DEItem.RegisterItemType<DEItem_ConvertDefendingUnits_Hustler_6>();
		DEItem.RegisterItemType<DEItem_ConvertDefendingUnits_MrM_1>();
		DEItem.RegisterItemType<DEItem_ConvertDefendingUnits_MrM_2>();
		DEItem.RegisterItemType<DEItem_ConvertDefendingUnits_MrM_3>();
		DEItem.RegisterItemType<DEItem_ConvertDefendingUnits_MrM_4>();
		DEItem.RegisterItemType<DEItem_ConvertDefendingUnits_MrM_5>();
		DEItem.RegisterItemType<DEItem_ConvertDefendingUnits_MrM_6>();
		DEItem.RegisterItemType<DEItem_AlarmSystem_1>();
		DEItem.RegisterItemType<DEItem_AlarmSystem_2>();
		DEItem.RegisterItemType<DEItem_AlarmSystem_3>();
		DEItem.RegisterItemType<DEItem_AlarmSystem_4>();
		DEItem.RegisterItemType<DEItem_AlarmSystem_5>();
		DEItem.RegisterItemType<DEItem_AlarmSystem_6>();
		DEItem.RegisterItemType<DEItem_AlarmSystem_7>();
		DEItem.RegisterItemType<DEItem_AlarmSystem_8>();
		DEItem.RegisterItemType<DEItem_AlarmSystem_9>();
		DEItem.RegisterItemType<DEItem_AlarmSystem_10>();
		DEItem.RegisterItemType<DEItem_AlarmSystem_11>();
		DEItem.RegisterItemType<DEItem_AlarmSystem_12>();
		DEItem.RegisterItemType<DEItem_ExtraBuilder>();
		DEItem.RegisterItemType<DEItem_CorruptCashier_1>();
		DEItem.RegisterItemType<DEItem_CorruptCashier_2>();
		DEItem.RegisterItemType<DEItem_CorruptCashier_3>();
		DEItem.RegisterItemType<DEItem_CorruptCashier_4>();
		DEItem.RegisterItemType<DEItem_CorruptCashier_5>();
		DEItem.RegisterItemType<DEItem_CorruptCashier_6>();
		DEItem.RegisterItemType<DEItem_CorruptCashier_7>();
		DEItem.RegisterItemType<DEItem_CorruptCashier_8>();
		DEItem.RegisterItemType<DEItem_CorruptCashier_9>();
		DEItem.RegisterItemType<DEItem_CorruptCashier_10>();
		DEItem.RegisterItemType<DEItem_CorruptCashier_11>();
		DEItem.RegisterItemType<DEItem_CorruptCashier_12>();
		DEItem.RegisterItemType<DEItem_Overload_1>();
		DEItem.RegisterItemType<DEItem_Overload_2>();
		DEItem.RegisterItemType<DEItem_Overload_3>();
		DEItem.RegisterItemType<DEItem_Overload_4>();
		DEItem.RegisterItemType<DEItem_Overload_5>();
		DEItem.RegisterItemType<DEItem_Overload_6>();
		DEItem.RegisterItemType<DEItem_Overload_7>();
		DEItem.RegisterItemType<DEItem_Overload_8>();
		DEItem.RegisterItemType<DEItem_Overload_9>();
		DEItem.RegisterItemType<DEItem_Overload_10>();
		DEItem.RegisterItemType<DEItem_Overload_11>();
		DEItem.RegisterItemType<DEItem_Overload_12>();
		DEItem.RegisterItemType<DEItem_MortarAccelerator_1>();
		DEItem.RegisterItemType<DEItem_MortarAccelerator_2>();
		DEItem.RegisterItemType<DEItem_MortarAccelerator_3>();
		DEItem.RegisterItemType<DEItem_MortarAccelerator_4>();
		DEItem.RegisterItemType<DEItem_MortarAccelerator_5>();
		DEItem.RegisterItemType<DEItem_MortarAccelerator_6>();
		DEItem.RegisterItemType<DEItem_MortarAccelerator_7>();
		DEItem.RegisterItemType<DEItem_MortarAccelerator_8>();
		DEItem.RegisterItemType<DEItem_MortarAccelerator_9>();
		DEItem.RegisterItemType<DEItem_MortarAccelerator_10>();
		DEItem.RegisterItemType<DEItem_MortarAccelerator_11>();
		DEItem.RegisterItemType<DEItem_MortarAccelerator_12>();
		DEItem.RegisterItemType<DEItem_MortarAccelerator_13>();
		DEItem.RegisterItemType<DEItem_MortarAccelerator_14>();
		DEItem.RegisterItemType<DEItem_MortarAccelerator_15>();
		DEItem.RegisterItemType<DEItem_MortarAccelerator_16>();
		DEItem.RegisterItemType<DEItem_MortarAccelerator_17>();
		DEItem.RegisterItemType<DEItem_MortarAccelerator_18>();
		DEItem.RegisterItemType<DEItem_AirPatrol_1>();
		DEItem.RegisterItemType<DEItem_AirPatrol_2>();
		DEItem.RegisterItemType<DEItem_AirPatrol_3>();
		DEItem.RegisterItemType<DEItem_AirPatrol_4>();
		DEItem.RegisterItemType<DEItem_AirPatrol_5>();
		DEItem.RegisterItemType<DEItem_AirPatrol_6>();
		DEItem.RegisterItemType<DEItem_AirPatrol_7>();
		DEItem.RegisterItemType<DEItem_AirPatrol_8>();
		DEItem.RegisterItemType<DEItem_AirPatrol_9>();
		DEItem.RegisterItemType<DEItem_AirPatrol_10>();
		DEItem.RegisterItemType<DEItem_AirPatrol_11>();
		DEItem.RegisterItemType<DEItem_AirPatrol_12>();
		DEItem.RegisterItemType<DEItem_Hellfire_1>();
		DEItem.RegisterItemType<DEItem_Hellfire_2>();
		DEItem.RegisterItemType<DEItem_Hellfire_3>();
		DEItem.RegisterItemType<DEItem_Hellfire_4>();
		DEItem.RegisterItemType<DEItem_Hellfire_5>();
		DEItem.RegisterItemType<DEItem_Hellfire_6>();
		DEItem.RegisterItemType<DEItem_Hellfire_7>();
		DEItem.RegisterItemType<DEItem_Hellfire_8>();
		DEItem.RegisterItemType<DEItem_Hellfire_9>();
		DEItem.RegisterItemType<DEItem_Hellfire_10>();
		DEItem.RegisterItemType<DEItem_Hellfire_11>();
		DEItem.RegisterItemType<DEItem_Hellfire_12>();
		DEItem.RegisterItemType<DEItem_Hellfire_13>();
		DEItem.RegisterItemType<DEItem_Hellfire_14>();
		DEItem.RegisterItemType<DEItem_Hellfire_16>();
		DEItem.RegisterItemType<DEItem_Contamination_1>();
		DEItem.RegisterItemType<DEItem_Contamination_2>();
		DEItem.RegisterItemType<DEItem_Contamination_3>();
		DEItem.RegisterItemType<DEItem_Contamination_4>();
		DEItem.RegisterItemType<DEItem_Contamination_5>();
		DEItem.RegisterItemType<DEItem_Contamination_6>();
		DEItem.RegisterItemType<DEItem_Contamination_7>();
		DEItem.RegisterItemType<DEItem_Contamination_8>();
		DEItem.RegisterItemType<DEItem_Contamination_9>();
		DEItem.RegisterItemType<DEItem_Contamination_10>();
		DEItem.RegisterItemType<DEItem_Contamination_11>();
		DEItem.RegisterItemType<DEItem_Contamination_12>();
		DEItem.RegisterItemType<DEItem_Contamination_13>();
		DEItem.RegisterItemType<DEItem_Contamination_14>();
		DEItem.RegisterItemType<DEItem_Contamination_16>();
		DEItem.RegisterItemType<DEItem_GuardTowerAccelerator_1>();
		DEItem.RegisterItemType<DEItem_GuardTowerAccelerator_2>();
		DEItem.RegisterItemType<DEItem_GuardTowerAccelerator_3>();
		DEItem.RegisterItemType<DEItem_GuardTowerAccelerator_4>();
		DEItem.RegisterItemType<DEItem_GuardTowerAccelerator_5>();
		DEItem.RegisterItemType<DEItem_GuardTowerAccelerator_6>();
		DEItem.RegisterItemType<DEItem_GuardTowerAccelerator_7>();
		DEItem.RegisterItemType<DEItem_GuardTowerAccelerator_8>();
		DEItem.RegisterItemType<DEItem_GuardTowerAccelerator_9>();
		DEItem.RegisterItemType<DEItem_GuardTowerAccelerator_10>();
		DEItem.RegisterItemType<DEItem_GuardTowerAccelerator_11>();
		DEItem.RegisterItemType<DEItem_GuardTowerAccelerator_12>();
		DEItem.RegisterItemType<DEItem_GuardTowerAccelerator_13>();
		DEItem.RegisterItemType<DEItem_GuardTowerAccelerator_14>();
		DEItem.RegisterItemType<DEItem_GuardTowerAccelerator_15>();
		DEItem.RegisterItemType<DEItem_GuardTowerAccelerator_16>();
		DEItem.RegisterItemType<DEItem_CannonAccelerator_1>();
		DEItem.RegisterItemType<DEItem_CannonAccelerator_2>();
		DEItem.RegisterItemType<DEItem_CannonAccelerator_3>();
		DEItem.RegisterItemType<DEItem_CannonAccelerator_4>();
		DEItem.RegisterItemType<DEItem_CannonAccelerator_5>();
		DEItem.RegisterItemType<DEItem_CannonAccelerator_6>();
		DEItem.RegisterItemType<DEItem_CannonAccelerator_7>();
		DEItem.RegisterItemType<DEItem_CannonAccelerator_8>();
		DEItem.RegisterItemType<DEItem_CannonAccelerator_9>();
		DEItem.RegisterItemType<DEItem_CannonAccelerator_10>();
		DEItem.RegisterItemType<DEItem_CannonAccelerator_11>();
		DEItem.RegisterItemType<DEItem_CannonAccelerator_12>();
		DEItem.RegisterItemType<DEItem_CannonAccelerator_13>();
		DEItem.RegisterItemType<DEItem_CannonAccelerator_14>();
		DEItem.RegisterItemType<DEItem_CannonAccelerator_15>();
		DEItem.RegisterItemType<DEItem_CannonAccelerator_16>();
		DEItem.RegisterItemType<DEItem_Berserk_1>();
		DEItem.RegisterItemType<DEItem_Berserk_2>();
		DEItem.RegisterItemType<DEItem_Berserk_3>();
		DEItem.RegisterItemType<DEItem_Berserk_4>();
		DEItem.RegisterItemType<DEItem_Berserk_5>();
		DEItem.RegisterItemType<DEItem_Berserk_6>();
		DEItem.RegisterItemType<DEItem_Berserk_7>();
		DEItem.RegisterItemType<DEItem_Berserk_8>();
		DEItem.RegisterItemType<DEItem_Berserk_9>();
		DEItem.RegisterItemType<DEItem_Berserk_10>();
		DEItem.RegisterItemType<DEItem_Berserk_11>();
		DEItem.RegisterItemType<DEItem_Berserk_12>();
		DEItem.RegisterItemType<DEItem_Berserk_13>();
		DEItem.RegisterItemType<DEItem_Berserk_14>();
		DEItem.RegisterItemType<DEItem_Berserk_15>();
		DEItem.RegisterItemType<DEItem_Berserk_16>();
		DEItem.RegisterItemType<DEItem_ExtraStaff_1>();
		DEItem.RegisterItemType<DEItem_ExtraStaff_2>();
		DEItem.RegisterItemType<DEItem_ExtraStaff_3>();
		DEItem.RegisterItemType<DEItem_ExtraStaff_4>();
		DEItem.RegisterItemType<DEItem_ExtraStaff_5>();
		DEItem.RegisterItemType<DEItem_ExtraStaff_6>();
		DEItem.RegisterItemType<DEItem_ExtraStaff_7>();
		DEItem.RegisterItemType<DEItem_ExtraStaff_8>();
		DEItem.RegisterItemType<DEItem_ExtraStaff_9>();
		DEItem.RegisterItemType<DEItem_ExtraStaff_10>();
		DEItem.RegisterItemType<DEItem_ExtraStaff_11>();
		DEItem.RegisterItemType<DEItem_ExtraStaff_12>();
		DEItem.RegisterItemType<DEItem_ExtraStaff_13>();
		DEItem.RegisterItemType<DEItem_ExtraStaff_14>();
		DEItem.RegisterItemType<DEItem_ExtraStaff_15>();
		DEItem.RegisterItemType<DEItem_ExtraStaff_16>();
		DEItem.RegisterItemType<DEItem_Overtime_1>();
		DEItem.RegisterItemType<DEItem_Overtime_2>();
		DEItem.RegisterItemType<DEItem_Overtime_3>();
		DEItem.RegisterItemType<DEItem_Overtime_4>();
		DEItem.RegisterItemType<DEItem_Overtime_5>();
		DEItem.RegisterItemType<DEItem_Overtime_6>();
		DEItem.RegisterItemType<DEItem_Overtime_7>();
		DEItem.RegisterItemType<DEItem_Overtime_8>();
		DEItem.RegisterItemType<DEItem_Overtime_9>();
		DEItem.RegisterItemType<DEItem_Overtime_10>();
		DEItem.RegisterItemType<DEItem_Overtime_11>();
		DEItem.RegisterItemType<DEItem_Overtime_12>();
		DEItem.RegisterItemType<DEItem_Overtime_13>();
		DEItem.RegisterItemType<DEItem_Overtime_14>();
		DEItem.RegisterItemType<DEItem_Overtime_15>();
		DEItem.RegisterItemType<DEItem_Overtime_16>();
	}

	/// <summary>
	/// Rebuilds the full list of available types on every call and picks one by index. If no type
	/// is available, list.Count is 0 and the integer modulo throws DivideByZeroException.
	/// </summary>
	public static DEItem CreateRandom()
	{
		List<DEItem> list = DEItem.CreateOneOfEachType();
		// DEMath.Abs keeps the value non-negative before the modulo. For example, a draw of 7 with
		// 5 available types selects index 2.
		return list[DEMath.Abs(DE.random.Next()) % list.Count];
	}

	/// <summary>
	/// Calls each factory twice: once for a throwaway instance whose isAvailable is tested, then
	/// again for the instance that is added. Every returned item is therefore a new object, not
	/// shared with the availability check.
	/// </summary>
	public static List<DEItem> CreateOneOfEachType()
	{
		List<DEItem> list = new List<DEItem>();
		foreach (KeyValuePair<string, Func<DEItem>> keyValuePair in DEItem.factoryMethods)
		{
			if (keyValuePair.Value().isAvailable)
			{
				list.Add(keyValuePair.Value());
			}
		}
		return list;
	}

	/// <summary>
	/// Removes from list, in place, every entry whose itemTypeId equals the id of any entry in
	/// types. After RemoveAt, i-- makes the loop revisit the element that shifted into slot i. For
	/// example, list [A,B,A] with types [A] removes index 0, keeps B, then removes the second A,
	/// leaving [B].
	/// </summary>
	public static void RemoveTypes(List<DEItem> list, List<DEItem> types)
	{
		for (int i = 0; i < list.Count; i++)
		{
			for (int j = 0; j < types.Count; j++)
			{
				if (list[i].itemTypeId == types[j].itemTypeId)
				{
					list.RemoveAt(i);
					i--;
					// One match is enough to remove the entry, so the inner loop stops after it.
					break;
				}
			}
		}
	}

	/// <summary>
	/// The new() constraint lets the lambda construct T directly. The stored delegate creates a new
	/// T each time it is invoked.
	/// </summary>
	private static void RegisterItemType<T>() where T : DEItem, new()
	{
		Func<DEItem> func = () => new T();
		string itemTypeId = func().itemTypeId;
		if (DEItem.factoryMethods.ContainsKey(itemTypeId))
		{
			DEDebug.LogError("Factory method already registered! itemTypeId=" + itemTypeId);
			return;
		}
		DEItem.factoryMethods.Add(itemTypeId, func);
	}

	/// <summary>
	/// Returns a new list of the registry keys, so callers can modify it without touching
	/// factoryMethods.
	/// </summary>
	public static List<string> GetAllItemTypeIds()
	{
		List<string> list = new List<string>();
		foreach (KeyValuePair<string, Func<DEItem>> keyValuePair in DEItem.factoryMethods)
		{
			list.Add(keyValuePair.Key);
		}
		return list;
	}

	public Color GetCardColour()
	{
		return DEItem.GetCardColour(this.rarity);
	}

	/// <summary>
	/// Takes the rarity's UI colour string, drops its first character (for the fallback value, the
	/// leading '#'), and passes the rest to Priralin.UIColorCoding.Convert.
	/// </summary>
	public static Color GetCardColour(DEItem.Rarity rarity)
	{
		return Priralin.UIColorCoding.Convert(DEItem.GetCardUIColour(rarity).Substring(1));
	}

	public string GetCardUIColour()
	{
		return DEItem.GetCardUIColour(this.rarity);
	}

	/// <summary>
	/// Each rarity maps to a localization key whose text is the colour string. The default branch
	/// is reached only for values outside the enum, such as a cast int 6, and returns the fallback
	/// after logging.
	/// </summary>
	public static string GetCardUIColour(DEItem.Rarity rarity)
	{
		string result = null;
		switch (rarity)
		{
		case DEItem.Rarity.Common:
			result = Priralin.UIText.Get("color_common");
			break;
		case DEItem.Rarity.Rare:
			result = Priralin.UIText.Get("color_rare");
			break;
		case DEItem.Rarity.SuperRare:
			result = Priralin.UIText.Get("color_superrare");
			break;
		case DEItem.Rarity.Epic:
			result = Priralin.UIText.Get("color_epic");
			break;
		case DEItem.Rarity.Legendary:
			result = Priralin.UIText.Get("color_legendary");
			break;
		case DEItem.Rarity.Notorious:
			result = Priralin.UIText.Get("color_notorious");
			break;
		default:
			DEDebug.LogError("GetCardUIColour - Unhandled rarity: " + rarity);
			result = "#FFFFFFFF";
			break;
		}
		return result;
	}

	/// <summary>
	/// Same per-rarity mapping with "rarity_" keys. Values outside the enum fall through the
	/// switch, log, and return "-".
	/// </summary>
	public string GetRarityString()
	{
		switch (this.rarity)
		{
		case DEItem.Rarity.Common:
			return Priralin.UIText.Get("rarity_common");
		case DEItem.Rarity.Rare:
			return Priralin.UIText.Get("rarity_rare");
		case DEItem.Rarity.SuperRare:
			return Priralin.UIText.Get("rarity_superrare");
		case DEItem.Rarity.Epic:
			return Priralin.UIText.Get("rarity_epic");
		case DEItem.Rarity.Legendary:
			return Priralin.UIText.Get("rarity_legendary");
		case DEItem.Rarity.Notorious:
			return Priralin.UIText.Get("rarity_notorious");
		}
		DEDebug.LogError("GetRarityString - Unhandled rarity: " + this.rarity);
		return "-";
	}

	/// <summary>
	/// A null id returns null without logging. A registered id returns a fresh instance. Any other
	/// id returns null and logs an error with a stack trace, except "key_super_rare", which returns
	/// null silently.
	/// </summary>
	public static DEItem FromItemTypeId(string itemTypeId)
	{
		if (itemTypeId == null)
		{
			return null;
		}
		if (DEItem.factoryMethods.ContainsKey(itemTypeId))
		{
			return DEItem.factoryMethods[itemTypeId]();
		}
		if (itemTypeId != "key_super_rare")
		{
			DEDebug.LogErrorWithStackTrace("Unhandled item type: " + itemTypeId);
		}
		return null;
	}

	/// <summary>
	/// Base record holds only the type id and inventoryId. FromData reads "itemTypeId" to choose
	/// the factory, and Restore reads "inventoryId" back.
	/// </summary>
	public virtual DEObjectData ToData()
	{
		DEObjectData data = new DEObjectData();
		data.SetString("itemTypeId", this.itemTypeId);
		data.SetLong("inventoryId", this.inventoryId);
		return data;
	}

	/// <summary>
	/// Only reads inventoryId. The type has already been fixed by the factory FromData chose, so
	/// itemTypeId is not read here.
	/// </summary>
	public virtual void Restore(DEObjectData data)
	{
		this.inventoryId = data.GetLong("inventoryId");
	}

	/// <summary>
	/// Null data returns null. Otherwise the stored itemTypeId selects a fresh instance through
	/// FromItemTypeId, and Restore fills it. An unknown or missing id yields null instead of a
	/// partly restored item.
	/// </summary>
	public static DEItem FromData(DEObjectData data)
	{
		if (data == null)
		{
			return null;
		}
		DEItem deitem = DEItem.FromItemTypeId(data.GetString("itemTypeId"));
		if (deitem != null)
		{
			deitem.Restore(data);
			return deitem;
		}
		return null;
	}

	/// <summary>
	/// The result is cached per itemTypeId while locked on _scores. The base score is rarity × 10.
	/// It then walks up the base types: an ancestor counts only if it is not DEItem and its own
	/// base type is not abstract. A counted ancestor with the same rarity adds 1; the first one
	/// with a different rarity ends the walk.
	/// </summary>
	public static int RarityScore(DEItem item)
	{
		Dictionary<string, int> scores = DEItem._scores;
		int result;
		lock (scores)
		{
			// The id is captured before the loop reassigns item to ancestor instances, so the
			// cache key always belongs to the original item.
			string text = item.itemTypeId;
			if (DEItem._scores.ContainsKey(text))
			{
				result = DEItem._scores[text];
			}
			else
			{
				DEItem.Rarity rarity = item.rarity;
				// For example, an Epic item gives 3 × 10 = 30. If two counted ancestors are also
				// Epic, the score becomes 32. Ten or more same-rarity counted ancestors would
				// reach the next rarity's range.
				int num = (int)item.rarity * 10;
				Type type = item.GetType();
				// The loop condition stops at DEItem or at a type with no base. After stepping,
				// type may be DEItem itself, which the inner type check excludes.
				while (type != typeof(DEItem) && type.GetBaseType() != null)
				{
					type = type.GetBaseType();
					if (!type.GetBaseType().IsAbstract && type != typeof(DEItem))
					{
						// A separate instance of the ancestor is built so that the ancestor's own
						// rarity override can be compared.
						item = (MWActivator.CreateInstance(type) as DEItem);
						if (item.rarity != rarity)
						{
							break;
						}
						num++;
					}
				}
				DEItem._scores.Add(text, num);
				result = num;
			}
		}
		return result;
	}

	/// <summary>
	/// With the previous-level flag set, the walk-down algorithm runs first. A null result (no
	/// usable base type, or an instance that could not be created) falls back to the default
	/// recipe.
	/// </summary>
	public virtual Priralin.ImmutableList<DEItem> ItemsToFormThis()
	{
		Priralin.ImmutableList<DEItem> immutableList = null;
		if (this.forgeCombinationUsesPreviousLevelItems)
		{
			immutableList = this.ItemsToFormThis_PreviousLevelCardsAlgorithm();
		}
		if (immutableList == null)
		{
			immutableList = this.ItemsToFormThis_Default();
		}
		return immutableList;
	}

	/// <summary>
	/// Starts from the direct base type, treated as the previous level. An abstract base or DEItem
	/// itself logs and returns null, which makes ItemsToFormThis use the default algorithm.
	/// </summary>
	public Priralin.ImmutableList<DEItem> ItemsToFormThis_PreviousLevelCardsAlgorithm()
	{
		Type type = base.GetType().GetBaseType();
		if (type.IsAbstract || type == typeof(DEItem))
		{
			DEDebug.LogError("ItemsToFormThis_PreviousLevelCards - Unable to find previous level card for item type " + base.GetType());
			return null;
		}
		List<DEItem> list = new List<DEItem>();
		// Each pass adds one instance of the current type. If that type also has
		// forgeCombinationUsesPreviousLevelItems, the next pass moves one level further down. For
		// a level-4 item with count 3 whose level-3 and level-2 types both set the flag, the list
		// becomes [L3, L2, L1]. If only level 3 lacked the flag, it would be [L3, L3, L3].
		for (int i = 0; i < this.forgeCombinationUsesItemCount; i++)
		{
			DEItem deitem = MWActivator.CreateInstance(type) as DEItem;
			if (deitem == null)
			{
				// A failed creation abandons the whole list, so ItemsToFormThis falls back rather
				// than returning a partial recipe.
				DEDebug.LogError("ItemsToFormThis_PreviousLevelCards - Unable to create item of type: " + type);
				return null;
			}
			list.Add(deitem);
			Type baseType = type.GetBaseType();
			// A second instance of the same type is built just to read its flag. The instance
			// added to the list is a different object.
			deitem = (MWActivator.CreateInstance(type) as DEItem);
			if (deitem.forgeCombinationUsesPreviousLevelItems)
			{
				type = baseType;
			}
		}
		// Sorts by ascending level, so the lowest-level prerequisite comes first in the returned
		// list.
		list.Sort((DEItem a, DEItem b) => a.level.CompareTo(b.level));
		return new Priralin.ImmutableList<DEItem>(list);
	}

	/// <summary>
	/// A custom combination from DEItemForgeCustomCombinations takes priority and is returned
	/// without caching. Otherwise the cached recipe is returned, or a new one is built from a
	/// filtered candidate pool, sorted, cut to the top 10 and sampled with a generator seeded from
	/// the item's id.
	/// </summary>
	protected Priralin.ImmutableList<DEItem> ItemsToFormThis_Default()
	{
		Priralin.ImmutableList<DEItem> combinationFor = DEItemForgeCustomCombinations.GetCombinationFor(this.itemTypeId);
		if (combinationFor != null)
		{
			return combinationFor;
		}
		Dictionary<string, Priralin.ImmutableList<DEItem>> obj = DEItem.prerequisites;
		Priralin.ImmutableList<DEItem> result;
		// RarityScore takes its own lock on _scores while this lock is held. RarityScore never
		// takes this lock, so the two are always acquired in the same order.
		lock (obj)
		{
			if (DEItem.prerequisites.ContainsKey(this.itemTypeId))
			{
				result = DEItem.prerequisites[this.itemTypeId];
			}
			else
			{
				// Candidates are fresh instances of every available type. Each removal below is
				// followed by i-- so that the element shifted into slot i is still checked.
				List<DEItem> list = DEItem.CreateOneOfEachType();
				for (int i = 0; i < list.Count; i++)
				{
					// Keeps Common candidates regardless of score, and keeps other candidates only
					// if they score strictly below this item. For a Rare item scoring 10, every
					// non-Common candidate scoring 10 or more is dropped.
					if (list[i].rarity != DEItem.Rarity.Common && DEItem.RarityScore(list[i]) >= DEItem.RarityScore(this))
					{
						list.RemoveAt(i);
						i--;
					}
					else if (list[i] is DEItem_Gold)
					{
						list.RemoveAt(i);
						i--;
					}
					else if (!list[i].canBeDrawn || list[i].removeFromForgePreReqs)
					{
						list.RemoveAt(i);
						i--;
					}
					else if (list[i].GetType().IsTypeAssignableFrom(base.GetType()) || base.GetType().IsTypeAssignableFrom(list[i].GetType()))
					{
						list.RemoveAt(i);
						i--;
					}
				}
				// Seeding from a hash of itemTypeId makes the draw repeatable. The same id over
				// the same candidate set always yields the same prerequisites.
				int seed = DEJenkinsHash.ComputeHash(this.itemTypeId);
				DERandom random = new DERandom(seed);
				List<DEItem> prerequisiteItems = new List<DEItem>();
				// Sorts ascending by RarityScore, breaking ties by itemTypeId. The order, and
				// therefore the seeded picks, do not depend on the dictionary's enumeration order.
				list.Sort(delegate(DEItem a, DEItem b)
				{
					int num = DEItem.RarityScore(a).CompareTo(DEItem.RarityScore(b));
					if (num == 0)
					{
						return a.itemTypeId.CompareTo(b.itemTypeId);
					}
					return num;
				});
				List<DEItem> topItems = new List<DEItem>();
				// Walks from the end of the list, so topItems holds up to 10 of the highest-scored
				// candidates in descending order. With 25 candidates, it takes indices 24 down to
				// 15.
				for (int j = list.Count - 1; j >= 0; j--)
				{
					if (topItems.Count >= 10)
					{
						break;
					}
					topItems.Add(list[j]);
				}
				// Each pick removes its item from topItems, so the recipe never repeats a type.
				// When fewer candidates remain than requested, the later calls add nothing.
				for (int k = 0; k < this.numberOfCardsToForgeThis; k++)
				{
					DEItem.AddRandomItemFromList(random, topItems, prerequisiteItems);
				}
				Priralin.ImmutableList<DEItem> immutableList = new Priralin.ImmutableList<DEItem>(prerequisiteItems);
				// Later calls return this same immutable list instance from the cache instead of
				// recomputing it.
				DEItem.prerequisites.Add(this.itemTypeId, immutableList);
				result = immutableList;
			}
		}
		return result;
	}

	/// <summary>
	/// Picks index nextPositiveInt % topItems.Count, removes that entry and adds a new instance of
	/// its type, so the caller never receives the candidate object itself. A draw of 23 with 10
	/// candidates picks index 3. An empty topItems leaves list unchanged.
	/// </summary>
	private static void AddRandomItemFromList(DERandom random, List<DEItem> topItems, List<DEItem> list)
	{
		if (topItems.Count > 0)
		{
			int index = random.nextPositiveInt % topItems.Count;
			DEItem deitem = topItems[index];
			topItems.RemoveAt(index);
			list.Add(MWActivator.CreateInstance(deitem.GetType()) as DEItem);
		}
	}

	/// <summary>
	/// A null list returns false without throwing. Otherwise it performs a linear scan comparing
	/// itemTypeId strings for equality.
	/// </summary>
	public static bool ContainsItemOfType(List<DEItem> list, string itemTypeId)
	{
		for (int i = 0; list != null && i < list.Count; i++)
		{
			if (list[i].itemTypeId == itemTypeId)
			{
				return true;
			}
		}
		return false;
	}
}
