/*
 * Sniper unit that registers its state set and starts idle. When idle, it searches for targets in
 * three steps: the nearest enemy unit that no friendly sniper already targets, then the closest
 * enemy unit, then a structure. When sheltered, it uses only the first step. When a living chopper
 * hits it, it switches to that chopper unless it is already targeting one.
 */
using UnityEngine;
using Priralin;
using System.Collections.Generic;

/*
	Sniper units that can attack ground units, air units and structures
	targetable in range.
*/

public class DEObject_Unit_Sniper : DEObject_Unit_RangeAttack_Shoot
{
	// ---------------------------------------------------------------------
	#region Life cycle

	public DEObject_Unit_Sniper()
	{
		_isRangedAttackUnit = true;

		// States
		stateMachine.RegisterState(new UnitState_Pursue_Distance_Sniper(this), DEObject.stateRegister_pursueDistance);
		stateMachine.RegisterState(new UnitState_DistanceAttackFormation(this, false), DEObject.stateRegister_attackDistanceFormation);
		stateMachine.RegisterState(new UnitState_Attack_Distance(this), DEObject.stateRegister_attackDistance);
		stateMachine.RegisterState(new UnitState_IdleMove(this), DEObject_Unit.stateRegister_idleMove);
		// The idle state gets the full search with its fallbacks. The sheltered state on the next
		// lines gets only the unit search.
		stateMachine.RegisterState(new UnitState_Idle(this, FindTarget_Sniper), DEObject.stateRegister_idle);
		stateMachine.RegisterState(new UnitState_IdleWithDelay(this), DEObject_Unit.stateRegister_idleWithDelay);
		stateMachine.RegisterState(new UnitState_Die(this), DEObject.stateRegister_die);
		stateMachine.RegisterState(new UnitState_IdleSheltered(this, FindTarget_Sniper_UnitOnly), DEObject_Unit.stateRegister_idleShelteredStorage);
		stateMachine.RegisterState(new UnitState_Defeated(this), DEObject_Unit.stateRegister_defeated);
		stateMachine.RegisterState(new UnitState_Victorious(this), DEObject_Unit.stateRegister_victorious);
		stateMachine.RegisterState(new UnitState_Retreat(this), DEObject_Unit.stateRegister_retreat);
		stateMachine.RegisterState(new UnitState_RetreatAttack(this), DEObject_Unit.stateRegister_retreatAttack);
		stateMachine.RegisterState(new UnitState_RetreatPursue(this), DEObject_Unit.stateRegister_retreatPursue);
		stateMachine.RegisterState(new UnitState_Knockback(this), DEObject_Unit.stateRegister_knockback);
		stateMachine.RegisterState(new UnitState_Jailed(this), DEObject_Unit.stateRegister_jailed);
		stateMachine.RegisterState(new UnitState_JailedMove(this), DEObject_Unit.stateRegister_jailedMove);

		// Start state
		this.SetState(UnitState_Idle.kStateID);
	}

	#endregion

	// ---------------------------------------------------------------------
	#region Base class overrides

	public override string objectTypeId { get { return "sniper"; } }
	public override string spreadsheetName { get { return "Unit_Sniper"; } }
	#endregion

	// ---------------------------------------------------------------------
	#region Working methods

	public DEObject FindTarget_Sniper()
	{
		// Each fallback runs only if the step before it returned null.
		DEObject obj = FindTarget_Sniper_UnitOnly();
		 
		if (obj == null)
		{
			obj = FindTarget_ClosestEnemyUnit();

			if (obj == null)
			{
				obj = FindTarget_FavorStructure();
			}
		}

		return obj;
	}

	public DEObject FindTarget_Sniper_UnitOnly()
	{
		// Builds two lists. Candidates are living enemy units that ground units can target, plus
		// propeller planes even when ground units cannot target them. The second list holds
		// friendly snipers, whose current targets count as already taken.
		bool foundTargetMatch = false;
		List<DEObject_Unit> potentialTargets = new List<DEObject_Unit>();
		List<DEObject_Unit> takenTargets = new List<DEObject_Unit>();
		
		for (int index = 0; index < world.UnitCount(); index++)
		{
			DEObject_Unit u = world.GetUnitByIndex(index);

			if (u == null || u.hitPoints <= 0 || (!u.isTargetableByGroundUnits && !(u is DEObject_Unit_Air_Airplane_Propeller))) continue;

			if (u.friendly == this.friendly)
			{
				if (u is DEObject_Unit_Sniper)
				{
					takenTargets.Add(u);
				}
			}
			else 
			{
				potentialTargets.Add(u);
			}
		}

		// Sorts candidates by squared distance from this unit, nearest first. Squared lengths keep
		// the same order as true distances.
		potentialTargets.Sort((DEObject_Unit u1, DEObject_Unit u2) => 
			{
				return (this.position2D - u1.position2D).sqrMagnitude.CompareTo((this.position2D - u2.position2D).sqrMagnitude);
			});
		
		DEObject obj = null;
		// Walks outward from the nearest candidate and returns the first one no friendly sniper
		// targets, but only within 3 units of the nearest one. Example: nearest A, with B 1 unit
		// beyond it. If A is taken, B is returned. If B were 4 units from A, A would be returned.
		// If every candidate is taken, the last pass leaves the nearest one. An empty list returns
		// null.
		for (int index = 0; index < potentialTargets.Count;index++)
		{
			obj = potentialTargets[index];
			var difference = 3f;
			// Beyond 3 units from the nearest candidate, spreading out is abandoned and the
			// nearest candidate is used.
			if ((obj.position2D - potentialTargets[0].position2D).sqrMagnitude > difference * difference)
			{
				obj = potentialTargets[0];
				break;
			}

			foundTargetMatch = false;
			for(int takenIndex = 0; takenIndex< takenTargets.Count;takenIndex++)
			{
				if (takenTargets[takenIndex].targetObject == obj)
				{
					// Resets to the nearest candidate so that, if the loop runs out, the nearest
					// candidate is returned. The loop then tries the next one.
					obj = potentialTargets[0];
					foundTargetMatch = true;
				}	
			}
			if (!foundTargetMatch)
			{
				break;
			}
		}
		return obj;	
	}

	/// <summary>
	/// Runs the base hit handling first, then may redirect this unit toward a chopper attacker.
	/// </summary>
	public override void TakeHit(float points, float spreadsheetPoints, Vector2 hitDirection, DEObject attacker, bool createTakeHitEffect, bool isAreaDamage = false, bool forceTakeHitEffect = false)
	{
		base.TakeHit(points, spreadsheetPoints, hitDirection, attacker, createTakeHitEffect, isAreaDamage, forceTakeHitEffect);

		// A chopper that is already targeted is kept, so a second chopper cannot pull the sniper
		// away.
		if (targetObject is DEObject_Unit_Air_Airplane_Propeller_Chopper)
		{
			return;
		}

		// The attacker must still be alive. A null attacker fails the type test.
		if (attacker is DEObject_Unit_Air_Airplane_Propeller_Chopper && attacker.hitPoints>0)
		{
			targetObject = attacker;
			this.stateMachine.SetState(DEObject.stateRegister_attackDistanceFormation);
		}
	}

	#endregion
}
