using UnityEngine;
using System.Collections.Generic;
using Priralin;

#region Classes

/// <summary>
/// Class for story mode overworld removable.
/// </summary>
public partial class DEObject_Removable : DEObject_Structure
{
    public const float rewardChance = 0.8f;
    public const float jackpotChance = 0.03f;
    public const int maxRunesGiven = 1;
    public const int jackpotRunes = 20;

    public bool awarded = false;

	public static System.TimeSpan giveoutInterval = new System.TimeSpan (12, 0, 0);

    public DECurrencyAmount reward = DECurrencyAmount.Invalid;
	#region Constructor & destructor
	public DEObject_Removable()
	{
		shape = new FShape_Rect(new Vector2(1f, 1f));
	}
	#endregion

	#region Methods
	public override Vector2 gridArea
	{
		get
		{
			return new Vector2(1f, 1f);
		}
	}

	public override string objectTypeId
	{
		get
		{
			return "removable";
		}
	}

	public override string spreadsheetName
	{
		get
		{
			return "Structure_Removables";
		}
	}

	public override bool isNavigable
	{
		get
		{
			return true;
		}
	}

	public override bool isTargetableByGroundUnits
	{
		get
		{
			return false;
		}
	}

	public override bool ignoredByDeathRecorder
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Processes a message.
	/// </summary>
	/// <param name="message">Message.</param>
	public override bool ProcessMessage(DEObjectData message)
	{
		if (message.GetString("id") == "upgrade")
		{
			// Check for previous remove operations
			if (world.HasBuildersToBuildOrUpgrade(this) == false)
			{
				UserMessages.ReportId("not_enough_builders");
				return false;
			}

			if (upgrading == false)
			{
				// Check if there are enough resources to perform upgrade
				if (world.DeductCurrencyForBuildOrUpgrade(this))
				{
					StartUpgrading(-1);
					FinishUpgrade();

					return true;
				}
			}
			else
			{
				DEDebug.LogError("Removable already being removed");
			}
			return false;
		}
		else
		{
			return base.ProcessMessage(message);
		}
	}

	/// <summary>
	/// Update the object.
	/// </summary>
	public override void Update()
	{
		base.Update();
	}

	/// <summary>
	/// Save this instance.
	/// </summary>
	public override DEObjectData Save()
	{
		DEObjectData data = base.Save();

		data.SetCurrency("reward", reward);

		return data;
	}

	/// <summary>
	/// Restore the specified data.
	/// </summary>
	/// <param name="data">Data.</param>
	public override bool Restore(DEObjectData data)
	{
		if (!base.Restore(data))
			return false;

        // Attempt to restore Runes first, since these are now tracked in reward
        int restoredRunes = data.GetInt("runesToGive");
        if(restoredRunes > 0)
        {
			reward = DECurrencyAmount.Create (DECurrencyType.Gold, restoredRunes);
        }
		// otherwise, attempt to restore the reward from the removable, normally
		else
		{
            reward = data.GetCurrency("reward");
		}

        if (reward == null)
        {
            reward = DECurrencyAmount.Invalid;
        }

		return true;
	}

	/// <summary>
    /// Creates a random removable.
	/// </summary>
	/// <param name="world">World.</param>
	/// <returns></returns>
    /// <summary>
    /// A random free tile inside the buildable part of the map (no structure on it), or false if none was found.
    /// </summary>
    public static bool FindLocationForRemovable(DEGameState world, out Vector2 pos)
    {
        int firstTile = 1;
        int tiles = Map.tilesPerRow - 2;
        for (int tries = 0; tries < 100; tries++)
        {
            pos = new Vector2(firstTile + DE.random.Next(tiles) + 0.5f, firstTile + DE.random.Next(tiles) + 0.5f);
            List<DEObject_Structure> there = world.GetObjectsInArea<DEObject_Structure>(new FShape_Rect(pos, new Vector2(1f, 1f)), true);
            if (there == null || there.Count == 0)
            {
                return true;
            }
        }
        pos = Vector2.zero;
        return false;
    }

    public static bool CreateRandomRemovable(DEGameState world)
    {
        Vector2 pos;
        if (!FindLocationForRemovable(world, out pos))
        {
            return false;
        }

		Spreadsheet sheet = SpreadsheetCache.GetByName("Structure_Removables");
		int totalTypes = sheet.GetInt("totalTypes", "LVL0", 1);

		// Find all eligible removables
		List<int> eligibleRemovables = new List<int>();
		for (int i = 0; i < totalTypes; i++)
		{
			bool enabled = sheet.GetBool("enabled", "LVL" + i);
			System.DateTime startDate = sheet.GetDate("startDate", "LVL" + i, System.DateTime.MinValue);
			System.DateTime endDate = sheet.GetDate("endDate", "LVL" + i, System.DateTime.MaxValue);

			if (enabled == false || DE.serverNow < startDate || DE.serverNow > endDate)
			{
				continue;
			}

			eligibleRemovables.Add(i);
		}

		if (eligibleRemovables.Count <= 0)
		{
			DEDebug.LogError("Unable to give out removable. None is available!");
			return false;
		}

		// Pick a random removable tier
		int selectedRemovableTier = eligibleRemovables[DE.random.Next() % eligibleRemovables.Count];

		DECurrencyAmount minAward = DECurrencyAmount.FromString(sheet.GetString("minAward", "LVL" + selectedRemovableTier));
		DECurrencyAmount maxAward = DECurrencyAmount.FromString(sheet.GetString("maxAward", "LVL" + selectedRemovableTier));

		// If the removable requires mansion level then multiply award by mansion level
		if (sheet.GetBool("multiplyByMansionLevel", "LVL" + selectedRemovableTier, false))
		{
            float multiplier = sheet.GetFloat("multiplyAndAddByValue", "LVL" + selectedRemovableTier, 1f);
            DEObject_Mansion mansion = world.RetrieveFirst<DEObject_Mansion>();
			if (mansion != null)
			{
                minAward = DECurrencyAmount.Create(minAward.currencyType, minAward.amount);
                maxAward = DECurrencyAmount.Create(maxAward.currencyType, maxAward.amount + (int)(maxAward.amount * (mansion.level - 1) * multiplier));
			}
		}

		// Generate randomized amount from min to max amount linear
		int amount = minAward.amount +
			(int)System.Math.Round((maxAward.amount - minAward.amount) * DE.random.NextDouble());

		DECurrencyAmount award = DECurrencyAmount.Create(minAward.currencyType, amount);

		// If the currency would be booster cash(BadBlue) and warehouse does not exist then
		// pay out regular cash.
		if (award.currencyType == DECurrencyType.BadBlue
            && world != null && world.RetrieveFirst<DEObject_Warehouse>() == null)
		{
            award = DECurrencyAmount.Create(DECurrencyType.Cash, award.amount);
		}

        DEObject_Removable obj = DEObjectFactory.Create<DEObject_Removable>("removable");
		obj.level = selectedRemovableTier;
		obj.SetPosition(pos);
		obj.AlignToGrid();
		obj.reward = award;
        obj.id = world.NextFixedObjectId();
        obj.RestoreHitpoints();
        world.AddObject(obj);
        world.ProcessAddAndRemoveLists();

        return true;
    }

	/// <summary>
	/// A utility method for logging the removably rune count
	/// </summary>
    public static void RemovableReport(DEGameState world)
    {
        if (world == null)
        {
            DEDebug.LogErrorWithStackTrace("RemovableReport: world is null!");
            return;
        }
        int count = 0;
        DEObject_Removable[] removables = world.GetObjects<DEObject_Removable>(null);
        for (int i = 0; i < removables.Length && removables[i] != null; i++)
        {
            count += removables[i].reward != null && removables[i].reward.currencyType == DECurrencyType.Gold ? removables[i].reward.amount : 0;
        }
        DEDebug.Log("Total removables: " + removables.Length
            + " Total runes: " + count);
    }
	
	/// <summary>
	/// Convert to string.
	/// </summary>
	/// <returns></returns>
	public override string ToString()
	{
        return base.ToString() + " reward=" + reward.ToString() + "\n";
	}

	protected override void FinishUpgrade ()
	{
		if (upgrading)
		{
			if (reward != null && reward.amount > 0)
			{
				string resource = null;
				switch (reward.currencyType) {
				case DECurrencyType.Gold:
						resource = "found_gold";
					break;
				case DECurrencyType.Cash:
						resource = "found_cash";
					break;
				case DECurrencyType.BadBlue:
						resource = "found_badblue";
					break;
				default:
					break;
				}
				string message = UIText.Get(resource, reward.amount.ToString());
				UserMessages.Report(
                    message
				);
                world.DepositCurrency(reward, "removedRemovable", "removedRemovable:" + spreadsheet.niceName);

                if (reward.currencyType == DECurrencyType.Gold)
                {
                    world.gameStats.totalSpecialCurrencyCollectedFromMap += reward.amount;
                }
            }else
			{
				UserMessages.Report(
					UIText.Get("object_removed", spreadsheet.niceName)
				);
			}
			
            awarded = true;
			_upgrading = false;
			Shutdown();
			world.Remove(this);
			RenderObjectManager.CreatePrefabEffect("Effects/RemovableRemoved", position3D, 0.3f);
			AudioManager.Play("ui_removable_removed", this);
		}
	}

	/// <summary>
	/// Calculates the defense power.
	/// </summary>
	/// <returns>The defense power.</returns>
	public override int ComputeDefensePower()
	{
        // removables have no defense power
        return 0;
	}
	#endregion
}
#endregion
