/*
 * Runs a 3x3 cloakable ranged defence that lobs mortar projectiles at the closest hostile
 * ground-targetable unit within a ring between its minimum and maximum range. Update clears
 * shotThisFrame, then drops the target and stops when the mortar is upgrading, dead or off the
 * network. It counts frames up to the attack interval, rechecks the current target, searches for a
 * new one only every tenth frame, and then fires and resets the timer. The interval starts at 180
 * frames and is shortened once per instance by a mortar accelerator item.
 */
using UnityEngine;

public class DEObject_Mortar : DEObject_RangeDefenseStructure
{
	public DEObject target;


	public DEObject_Mortar() : base()
	{
		shape = new FShape_Rect(new Vector2(3f, 3f));
	}

    public override bool isCloakable { get { return true; } }
	public override bool hasTarget { get { return (target != null); } }

    public override Vector2 gridArea
    {
        get { return new Vector2(3, 3); }
    }

    public override string objectTypeId
	{
		get { return "mortar"; }
	}

	public override string spreadsheetName
	{
		get { return "Structure_Mortar"; }
	}

	private void DoFire()
	{
		DEObject_Projectile_Mortar projectile = new DEObject_Projectile_Mortar();
		projectile.owner = this;
		projectile.initialPosition = position2D;
		projectile.targetPosition = target.position2D;
		// The second SetPosition overrides this one, placing the projectile 0.8 higher on z.
		projectile.SetPosition(position2D);
		projectile.damageCaused = CalcDamagePerAttack();
		projectile.SetPosition(position3D + new Vector3(0, 0, 0.8f));
		world.AddObject(projectile);

		// Play sound
		AudioManager.Play("game_mortar_fire", this);

		// Do effect
		RenderObjectManager.CreatePrefabEffect("Effects/MortarLaunch", position2D, 0.5f);

		shotThisFrame = true;
	}

    bool initialisedAttackInterval = false;
    int attackIntervalFrames = 180;

    public override bool IsEquipable(DEItem item)
    {
        if (item is DEItem_MortarAccelerator)
        {
            if (equippedItems == null || !equippedItems.ContainsItemOfType<DEItem_MortarAccelerator>())
            {
                return true;
            }
        }

        return base.IsEquipable(item);
    }

    public override void Update()
	{
		base.Update();

        // Computed once per instance, so an accelerator fitted later does not change the interval
        // here.
        if (!initialisedAttackInterval)
        {
            attackIntervalFrames = 180;

            DEItem_MortarAccelerator accelerator = (equippedItems != null ? equippedItems.GetFirstItemOfType<DEItem_MortarAccelerator>() : null);
            if (accelerator != null)
            {
                // Note: A 10% speedup == 1/1.1 the attack interval.
                float speedupMultipler = 1.0f / (1f + accelerator.SpeedupPercentage());
                attackIntervalFrames = (int) (attackIntervalFrames * speedupMultipler);
            }

            initialisedAttackInterval = true;
        }

		shotThisFrame = false;

		// Handle disabled turret
		if (upgrading || hitPoints <= 0f || !IsConnectedToNetwork())
		{
			// The target is dropped and fireTimer is not advanced while the mortar is disabled.
			target = null;
			return;
		}

		// Increment our fire timer
		fireTimer++;
		// The timer is only reset by a shot, so once it reaches the interval the mortar fires on
		// the first frame a target is available.
		if (fireTimer < attackIntervalFrames) // Only fire every 3 seconds
		{
			return;
		}

		// Check we still have a valid target.
		float rangeSqrd = spreadsheet.attackRange * spreadsheet.attackRange;
		float minRangeSqrd = spreadsheet.attackRangeMin * spreadsheet.attackRangeMin;
		// Squared distances are compared with squared ranges, so no square root is needed.
		float toraxSqrd = (target == null ? 0f : (target.position2D - position2D).sqrMagnitude);

		if (target == null || toraxSqrd > rangeSqrd || toraxSqrd < minRangeSqrd || target.hitPoints <= 0f)
		{
			target = null;
		}

		// Not currently tracking anything. Find a new target
		if (target == null)
		{
			// Each frame without a target increments the counter, so the search runs only every
			// tenth such frame.
			if (++findTargetLoadBalancer >= 10)
			{
				target = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Unit>
                (
					position2D,
					delegate (DEObject_Unit unit)
					{
						if (unit == null || unit.friendly || unit.hitPoints <= 0f || unit.isTargetableByGroundUnits == false)
						{
							return false;
						}

						float distSq = (unit.position2D - position2D).sqrMagnitude;

						// The search excludes units exactly on either bound, while the recheck
						// above keeps a current target sitting exactly at minimum or maximum
						// range.
						if (minRangeSqrd >= distSq || distSq >= rangeSqrd)
						{
							return false;
						}

						return true;
					}
                );
				findTargetLoadBalancer = 0;
			}
		}

		if (target != null && world != null && !world.battleEndedConditionReached)
		{
			DoFire();
			fireTimer = 0;
		}
	}

	private int fireTimer = 0;
	private int findTargetLoadBalancer = 0;
	/// <summary>
	/// True only in the frame DoFire runs, because Update clears it at the start of every frame.
	/// </summary>
	public bool shotThisFrame = false;
}
