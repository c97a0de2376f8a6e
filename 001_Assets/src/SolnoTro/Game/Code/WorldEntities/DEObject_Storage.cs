/*
 * Holds up to three currency stores, one per array slot indexed by the currency type's numeric
 * value. An empty slot reads as zero and ignores deposits and withdrawals. The base constructor
 * only allocates the slots, so which currencies a storage holds depends on what code places in
 * them. Save, Restore, hits, depletion and starting amounts all apply to every filled slot.
 */
using UnityEngine;

public abstract class DEObject_Storage : DEObject_ResourceHolder
{
	protected DECurrencyStorage[] storages = new DECurrencyStorage[3];

	public override Vector2 gridArea => new Vector2(4f, 4f);

	public DEObject_Storage()
	{
		shape = new FShape_Rect(Vector2.one);
	}

	public int GetMaxStorage(DECurrencyType currencyType)
	{
		if (storages[(int)currencyType] != null)
		{
			return storages[(int)currencyType].maxStorage;
		}
		return 0;
	}

	public int GetUnitsStored(DECurrencyType currencyType)
	{
		if (storages[(int)currencyType] != null)
		{
			return storages[(int)currencyType].GetUnitsStored();
		}
		return 0;
	}

	/// <summary>
	/// Returns the store's own Deposit result, or 0 when this storage has no slot for the currency.
	/// </summary>
	public int Deposit(DECurrencyType currencyType, int units)
	{
		if (storages[(int)currencyType] != null)
		{
			return storages[(int)currencyType].Deposit(units);
		}
		return 0;
	}

	public int Withdraw(DECurrencyType currencyType, int units)
	{
		if (storages[(int)currencyType] != null)
		{
			return storages[(int)currencyType].Withdraw(units);
		}
		return 0;
	}

	public float GetPercentageFull(DECurrencyType currencyType)
	{
		if (storages[(int)currencyType] != null)
		{
			return storages[(int)currencyType].percentageFull;
		}
		return 0f;
	}

	public override void DepleteToPercentage(float percentage)
	{
		for (int i = 0; storages != null && i < storages.Length; i++)
		{
			if (storages[i] != null)
			{
				storages[i].DepleteToPercentage(percentage);
			}
		}
	}

	public override DEObjectData Save()
	{
		DEObjectData dEObjectData = base.Save();
		for (int i = 0; i < 3; i++)
		{
			if (storages[i] != null)
			{
				// Each store is saved under its slot number, giving storageData_0 to
				// storageData_2. Restore reads the same keys.
				dEObjectData.SetData("storageData_" + i, storages[i].Save());
			}
		}
		return dEObjectData;
	}

	public override bool Restore(DEObjectData data)
	{
		if (base.Restore(data))
		{
			DEObjectData data2 = null;
			// Older saves used named keys. These are loaded into slots 0 and 1 before the numbered
			// keys, so a numbered entry, when present, is applied afterwards.
			data2 = data.GetData("storageData_MetalOre");
			if (data2 != null)
			{
				DEDebug.LogWarning("Restored legacy metal ore storage. Ignore following message");
				storages[0].Restore(data2);
			}
			data2 = data.GetData("storageData_LifeForce");
			if (data2 != null)
			{
				DEDebug.LogWarning("Restored legacy life force storage. Ignore following message");
				storages[1].Restore(data2);
			}
			for (int i = 0; i < 3; i++)
			{
				if (storages[i] != null)
				{
					storages[i].Restore(data.GetData("storageData_" + i));
				}
			}
			return true;
		}
		return false;
	}

	public override void TakeHit(float points, float spreadsheetPoints, Vector2 hitDirection, DEObject attacker, bool createTakeHitEffect, bool isAreaDamage, bool forceTakeHitEffect)
	{
		base.TakeHit(points, spreadsheetPoints, hitDirection, attacker, createTakeHitEffect, isAreaDamage, forceTakeHitEffect);
		// Stored currency is reduced using the health fraction left after the base class has
		// applied the damage. That fraction is why the base call must come first.
		float num = CalcPercentageHealthy();
		for (int i = 0; i < 3; i++)
		{
			if (storages[i] != null)
			{
				storages[i].DeductCurrencyFromHit(num);
			}
		}
	}

	public void ObtainStartingAmounts()
	{
		for (int i = 0; i < 3; i++)
		{
			if (storages[i] != null)
			{
				storages[i].ObtainStartingAmount();
			}
		}
	}

	protected override void FinishUpgrade()
	{
		base.FinishUpgrade();
		if (Game.uiSafeArea != null)
		{
			UIHandler_HUD uIHandler_HUD = Game.uiSafeArea.FindHandler<UIHandler_HUD>();
			if (uIHandler_HUD != null)
			{
				uIHandler_HUD.ForceCurrencyReset();
			}
		}
	}

	public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade, int upgradeItemIndex)
	{
		base.PopulateInfoGrid(addContentLine, forUpgrade, upgradeItemIndex);
		if (GetMaxStorage(DECurrencyType.BadBlue) > 0)
		{
			if (forUpgrade && upgradeItemIndex < 0)
			{
				// To preview the upgrade, level is raised briefly to read the next level's
				// capacity and then restored. Both values are captured before the lambda, so the
				// line shows, for example, "1000#FFFF00FF + 500" for 1000 rising to 1500.
				int current = spreadsheet.maxStorage;
				level++;
				int next = spreadsheet.maxStorage;
				level--;
				addContentLine(Priralin.UIText.Get("life_force"), () => current + "#FFFF00FF + " + (next - current));
			}
			else
			{
				// Outside an upgrade preview, the lambda reads the live stored and maximum amounts
				// each time it is called.
				addContentLine(Priralin.UIText.Get("life_force"), () => GetUnitsStored(DECurrencyType.BadBlue) + " / " + GetMaxStorage(DECurrencyType.BadBlue));
			}
		}
		// The silver line is skipped when this storage has no cash capacity.
		if (GetMaxStorage(DECurrencyType.Cash) <= 0)
		{
			return;
		}
		if (forUpgrade && upgradeItemIndex < 0)
		{
			int current2 = spreadsheet.maxStorage;
			level++;
			int next2 = spreadsheet.maxStorage;
			level--;
			addContentLine(Priralin.UIText.Get("silver"), () => current2 + "#FFFF00FF + " + (next2 - current2));
		}
		else
		{
			addContentLine(Priralin.UIText.Get("silver"), () => GetUnitsStored(DECurrencyType.Cash) + " / " + GetMaxStorage(DECurrencyType.Cash));
		}
	}
}
