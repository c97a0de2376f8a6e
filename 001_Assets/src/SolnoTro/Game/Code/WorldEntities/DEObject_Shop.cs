/*
 * A cash-producing extractor that handles its own collect message, accepts one corrupt-cashier
 * item and adds henchman and item bonuses to its hourly output.
 */
using UnityEngine;

public class DEObject_Shop : DEObject_Extractor
{
	public override string objectTypeId => "extractorSilver";

	public override string spreadsheetName => "Structure_Shop";

	public DEObject_Shop()
		: base(DECurrencyType.Cash)
	{
	}

	public override bool ProcessMessage(DEObjectData message)
	{
		if (message.GetString("id") == "collect")
		{
			ProcessCollectMessage(DECurrencyType.Cash);
			return true;
		}
		return base.ProcessMessage(message);
	}

	public override bool IsEquipable(DEItem item)
	{
		// Only one corrupt cashier may be equipped. Any other item falls through to the base
		// rules.
		if (item is DEItem_CorruptCashier && (equippedItems == null || equippedItems.CountItemsOfType<DEItem_CorruptCashier>() <= 0))
		{
			return true;
		}
		return base.IsEquipable(item);
	}

	protected override int CalcHourlyProductionBonus()
	{
		int num = 0;
		if (world.henchman != null && world.henchman.cashProductionBonusMultiplier > 1f)
		{
			// Only the amount above the base rate counts as bonus. For example, 100 per hour with
			// a 1.5 multiplier gives 150 − 100 = 50.
			num = (int)((float)spreadsheet.productionPerHour * world.henchman.cashProductionBonusMultiplier) - spreadsheet.productionPerHour;
		}
		if (equippedItems != null && equippedItems.ContainsItemOfType<DEItem_CorruptCashier>())
		{
			DEItem_CorruptCashier firstItemOfType = equippedItems.GetFirstItemOfType<DEItem_CorruptCashier>();
			if (firstItemOfType != null)
			{
				// The item adds a fraction of base production. For example, 0.2 of 100 adds 20 on
				// top of the henchman bonus.
				num += (int)((float)spreadsheet.productionPerHour * firstItemOfType.additionalProductionPerHour);
			}
		}
		return num + base.CalcHourlyProductionBonus();
	}

	protected override void PlayCollectSound(float percentageCollected)
	{
		// Collecting more than two thirds, more than one third, or less plays the large, medium or
		// small sound.
		if (percentageCollected > 2f / 3f)
		{
			AudioManager.Play("collect_cash_3");
		}
		else if (percentageCollected > 1f / 3f)
		{
			AudioManager.Play("collect_cash_2");
		}
		else
		{
			AudioManager.Play("collect_cash_1");
		}
	}
}
