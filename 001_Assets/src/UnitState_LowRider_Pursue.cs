/*
 * Pursuit for hostile low riders that switches to attack (state 4) as soon as something lies in
 * its path or the chosen target is within DEObject_Vehicle_LowRider.maxAttackDistanceSq. On start
 * it plans a melee-style path. If the unit is still in state 6, it then either falls back to state
 * 0 when no path exists or plays the vehicle's start sound.
 */
using UnityEngine;

public class UnitState_LowRider_Pursue : UnitState_Vehicle_Pursue
{
	public UnitState_LowRider_Pursue(DEObject_Unit owner) : base(owner)
	{
	}

	private DEObject_Vehicle_LowRider lowRider
	{
		get
		{
			return owner as DEObject_Vehicle_LowRider;
		}
	}

	protected override int noWaysPointsFallbackState
	{
		get
		{
			return 0;
		}
	}

	public override void OnStart(int previousStateId)
	{
		base.OnStart(previousStateId);
		base.DoMeleeAttackPathfinding(false, false);
		if (owner.stateMachine.currentStateId == 6)
		{
			if (this.wayPoints == null)
			{
				base.SetState(this.noWaysPointsFallbackState);
				return;
			}
			this.initialTargetObjectPosition = owner.targetObject.position2D;
			string startSound = "game_vehicle_start";
			if (owner is DEObject_Vehicle)
			{
				startSound = (owner as DEObject_Vehicle).startSoundEffect;
			}
			AudioManager.Play(startSound, owner);
		}
	}

	public override void Update()
	{
		if (owner.hitPoints > 0f && !owner.friendly)
		{
			DEObject targetAhead = this.FindTargetAhead();
			if (targetAhead != null)
			{
				owner.targetObject = targetAhead;
				base.SetState(4);
				return;
			}
			// Both sides of this comparison are squared distances.
			if (owner.targetObject != null && (owner.targetObject.position2D - owner.position2D).sqrMagnitude < DEObject_Vehicle_LowRider.maxAttackDistanceSq)
			{
				base.SetState(4);
				return;
			}
		}
		base.Update();
	}

	/// <summary>
	/// Structures ahead are returned before any unit is considered, and among units the first match
	/// in world order wins.
	/// </summary>
	public DEObject FindTargetAhead()
	{
		// While the current target is a chopper, nothing found ahead replaces it.
		if (owner.friendly || owner.targetObject is DEObject_Unit_Air_Airplane_Propeller_Chopper)
		{
			return null;
		}
		Vector2 facingOffset = this.lowRider.CalcFacingOffset();
		Vector2 scanPosition = this.lowRider.position2D;
		// The probe points are the tile centre plus one to four facing offsets, so the tile the
		// vehicle stands on is not probed.
		scanPosition.x = DEMath.Floor(scanPosition.x) + 0.5f;
		scanPosition.y = DEMath.Floor(scanPosition.y) + 0.5f;
		scanPosition += facingOffset;
		for (int i = 0; i < 4; i++)
		{
			Vector2 tilePosition = scanPosition + facingOffset * (float)i;
			if (Map.IsWithinBounds(tilePosition) && this.lowRider.world.navigationGrid[Map.PositionToTileIndex(tilePosition)] != null)
			{
				DEObject_Structure structure = this.lowRider.world.navigationGrid[Map.PositionToTileIndex(tilePosition)];
				// Walls are skipped, as are structures that ground units cannot target or that are
				// already destroyed.
				if (structure != null && !(structure is DEObject_Wall) && structure.isTargetableByGroundUnits && structure.hitPoints > 0f)
				{
					return structure;
				}
			}
		}
		for (int j = 0; j < owner.world.UnitCount(); j++)
		{
			DEObject_Unit unit = owner.world.GetUnitByIndex(j);
			if (unit.friendly != owner.friendly && unit.hitPoints > 0f)
			{
				// Enemy choppers are matched by distance alone, regardless of facing.
				if (unit is DEObject_Unit_Air_Airplane_Propeller_Chopper)
				{
					if ((unit.position2D - owner.position2D).sqrMagnitude <= DEObject_Vehicle_LowRider.maxAttackDistanceSq)
					{
						return unit;
					}
				}
				else if (Map.IsWithinBounds(unit.position2D))
				{
					// Ground units match only when their tile coincides with one of the same four
					// probe tiles used for structures.
					Vector2 unitTilePosition = unit.position2D;
					unitTilePosition.x = DEMath.Floor(unitTilePosition.x) + 0.5f;
					unitTilePosition.y = DEMath.Floor(unitTilePosition.y) + 0.5f;
					int unitTileIndex = Map.PositionToTileIndex(unitTilePosition);
					for (int k = 0; k < 4; k++)
					{
						Vector2 tilePosition = scanPosition + facingOffset * (float)k;
						if (Map.IsWithinBounds(tilePosition) && unitTileIndex == Map.PositionToTileIndex(tilePosition))
						{
							return unit;
						}
					}
				}
			}
		}
		return null;
	}
}
