/*
 * Adds two combat behaviours to resource-holding structures. An equipped alarm system fires once,
 * after the structure is first found damaged, and in battle mode spawns friendly cop cars at the
 * nearest map edge. Hits from the Toucan attacker are scaled by a settings multiplier while few
 * buildings have been destroyed, and the settings values are cached on the first such hit.
 */
using UnityEngine;

///////////////////////////////////////////////////////////////////////////////
public abstract class DEObject_ResourceHolder : DEObject_PopulatableStructure
{
	/// <summary>
	/// Set by the first check that finds the structure damaged, whether or not cop cars were
	/// spawned, so the alarm can trigger at most once per object lifetime.
	/// </summary>
	private bool	hasUsedAlarmSystem				= false;
	
	// caching for update loop optimization
	private float	TakeHit_cachedMultiplier 		= -1;
	/// <summary>
	/// -1 marks the cache as not yet filled from DE.settings.
	/// </summary>
	private int		TakeHit_destroyedBuildingCount	= -1;

	///////////////////////////////////////////////////////////////////////////////
	public virtual void DepleteToPercentage(float percentage)
	{
	}

	///////////////////////////////////////////////////////////////////////////////
	public override bool IsEquipable(DEItem item)
	{
		if (base.IsEquipable(item))
			return true;
		else if (item is DEItem_AlarmSystem)
		{
			// not already equipped
			if (equippedItems == null || equippedItems.CountItemsOfType<DEItem_AlarmSystem>() <= 0)
				return true;
		}
		return false;
	}
	
	///////////////////////////////////////////////////////////////////////////////
	public override void Update()
	{
		base.Update();
		
		Update_UseAlarmSystem();
	}
	
	///////////////////////////////////////////////////////////////////////////////
	private void Update_UseAlarmSystem()
	{
		// Runs on one update in 30, staggered by object id so holders don't all check on the same
		// frame, and only once hit points are below maximum.
		if (!hasUsedAlarmSystem && (world.updateCount + id) % 30 == 0 && CalcMaxHitPoints() > hitPoints)
		{
			if (equippedItems != null && equippedItems.ContainsItemOfType<DEItem_AlarmSystem>() && world.battleMode)
			{
				DEItem_AlarmSystem alarm = equippedItems.GetFirstItemOfType<DEItem_AlarmSystem>();				
				for (int i = 0; i < alarm.copCars; i++)
				{
					Vector2 closestEdge;
					Vector2 furthestEdge;
					// Each car looks up its edge from a point shifted diagonally by its index, so
					// cars can enter at different edges.
					Map.FindClosestEdge(position2D + Vector2.one * i, out closestEdge, out furthestEdge);

					DEObject_Vehicle_CopCar copCar = DEObjectFactory.Create<DEObject_Vehicle_CopCar>("copcar");
					copCar.level = alarm.copCarLevel;
					copCar.SetPosition(closestEdge);
					copCar.friendly = true;
					
					world.AddObject(copCar);
				}
				
				AudioManager.Play("alarm_system_activated");
			}
			
			hasUsedAlarmSystem = true;
		}
	}
	
	///////////////////////////////////////////////////////////////////////////////
	public override void TakeHit(float points, float spreadsheetPoints, Vector2 hitDirection, DEObject attacker, bool createTakeHitEffect, bool isAreaDamage, bool forceTakeHitEffect)
	{
		if(attacker is DEObject_Unit_Air_Airplane_Propeller_Toucan)
		{
			if(TakeHit_destroyedBuildingCount < 0 || TakeHit_cachedMultiplier < 0)
			{
				TakeHit_destroyedBuildingCount	= DE.settings.toucanHitMultiplierDestroyedBuildingCount;
				TakeHit_cachedMultiplier		= DE.settings.toucanHitMultiplierResourceExploitDefense;
			}

			float multiplier = 1.0f;
			int destroyedBuildingCount = world.CountDestroyedBuildingsFrameCached(TakeHit_destroyedBuildingCount);
			// For example, with a threshold of 3 and one destroyed building, the Toucan's damage
			// is multiplied; once the count reaches 3 the damage is unscaled.
			if(destroyedBuildingCount < TakeHit_destroyedBuildingCount)
				multiplier = TakeHit_cachedMultiplier;

			points *= multiplier;
		}

		base.TakeHit(points, spreadsheetPoints, hitDirection, attacker, createTakeHitEffect, isAreaDamage, forceTakeHitEffect);
	}
}
