/*
 * Extractor that produces the BadBlue currency, handling the collect message, tiered collect
 * sounds and a storage warning itself. Its hourly bonus combines a henchman multiplier with a
 * Chemist item. In battle, Update detects the update on which hit points drop to zero and then
 * triggers an explosion and camera shake and removes the poison aura. That aura is created on the
 * first Update, if it is a battle update and a Contamination item is equipped.
 */
using UnityEngine;

public class DEObject_Lab : DEObject_Extractor
{
	bool initialisedPoisonAura = false;

	DEObject_Aura_Poison poisonAura;
	/// <summary>
	/// Hit points from the previous update; the explosion fires only on the update where hit points
	/// cross from above zero to zero or below.
	/// </summary>
	float previousHitPoints = 100.0f;

    public DEObject_Lab()
        : base(DECurrencyType.BadBlue)
    {
        this.shape = new FShape_Rect(new UnityEngine.Vector2(4, 4)); 
    }

    public override string objectTypeId
    {
        get { return "extractorLifeForce"; }
    }

    public override string spreadsheetName
    {
        get { return "Structure_Lab"; }
    }

    public override UnityEngine.Vector2 gridArea
    {
        get { return new Vector2(4, 4); }
    }

    public override bool IsEquipable(DEItem item)
    {
        if (item is DEItem_Chemist)
        {
            if (equippedItems == null || equippedItems.CountItemsOfType<DEItem_Chemist>() <= 0)
                return true;
        }

        if (item is DEItem_Fortify && equippedItems != null && equippedItems.CountItemsOfType<DEItem_Fortify>() >= 3)
            return false;

        if(item is DEItem_Contamination)
        {
            if (equippedItems == null || equippedItems.CountItemsOfType<DEItem_Contamination>() <= 0)
                return true;
        }

        return base.IsEquipable(item);
    }

    protected override int CalcHourlyProductionBonus()
    {
        int bonusValue = 0;
            // Only the excess over normal production counts: 100 per hour with multiplier 1.5
            // gives 150 - 100 = 50.
            if (world.henchman != null && world.henchman.badBlueProductionBonusMultiplier > 1.0f)
                bonusValue = (int)(spreadsheet.productionPerHour * world.henchman.badBlueProductionBonusMultiplier) - spreadsheet.productionPerHour;

        if (equippedItems != null && equippedItems.ContainsItemOfType<DEItem_Chemist>())
        {
            var chemist = equippedItems.GetFirstItemOfType<DEItem_Chemist>();
            // Chemist adds a fraction of base production, e.g. 0.2 of 100 gives 20.
            if (chemist != null)
                bonusValue += (int)(spreadsheet.productionPerHour * chemist.additionalProductionPerHour);
        }

        return bonusValue + base.CalcHourlyProductionBonus();
    }

    public override bool ProcessMessage(DEObjectData message)
    {
        if (message.GetString("id") == "collect")
        {
            ProcessCollectMessage(DECurrencyType.BadBlue, true);
            return true;
        }
        return base.ProcessMessage(message);
    }

    protected override void PlayCollectSound(float percentageCollected)
    {
        // Thirds of the collected fraction pick the sound: 0.5 plays the second tier.
        if (percentageCollected > 2f / 3f)
            AudioManager.Play("collect_badblue_3");
        else if (percentageCollected > 1f / 3f)
            AudioManager.Play("collect_badblue_2");
        else
            AudioManager.Play("collect_badblue_1");
    }

    protected override void ReportNeedStorage()
    {
        UserMessages.ReportId("need_lifeforce_storage");
    }

    public override void Update()
    {
        base.Update();

        if (hitPoints <= 0.0f && previousHitPoints > 0.0f && world.battleMode)
        {
            // Explosion strength and radius come from the spreadsheet, defaulting to 100 and 5.
            DEExplosion.Create(world, position3D,
                spreadsheet.GetInt("destructionExplosionHitpoints", 100, true), spreadsheet.GetFloat("destructionExplosionRadius", 5, true), null,
                "lab_explode", true, 3, this);

			RenderObjectManager.CameraShakeEffect(0.5f, 80.0f, 5.0f, 10.0f);

			if(poisonAura != null)
			{
				poisonAura.RemoveFromWorld();
				poisonAura = null;
			}
        }

		previousHitPoints = hitPoints;

		if(!initialisedPoisonAura)
		{
			// Checked only once: if the first Update is outside battle or has no items, no aura is
			// ever created.
			if(world != null && world.battleMode && equippedItems != null)
			{
				var contamination = equippedItems.GetFirstItemOfType<DEItem_Contamination>();

				if(contamination != null)
				{
					// Passes float.MaxValue and the Contamination damage per second truncated to
					// int; the radius comes from the "poinsonRadius" spreadsheet entry, default 1.
					poisonAura = new DEObject_Aura_Poison(null, float.MaxValue, (int)contamination.damagePerSecond);
					poisonAura.SetPosition(position3D);
					poisonAura.radius = spreadsheet.GetFloat("poinsonRadius", 1);
					world.AddObject(poisonAura);
				}
			}

			initialisedPoisonAura = true;
		}
    }
}
