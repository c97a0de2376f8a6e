using UnityEngine;

public class UnitState {
	// Ids by the names the tutorial and the structures use.
	public enum AIState {
		GoHouse = StateId.IdleMove,
		InJail_Pooped = StateId.Jailed,
		InJail_SpecialWing = StateId.JailedMove,
		Van_LookForStructures = StateId.Pursue_Position,
		Vehicle_Enter = StateId.Pursue,
		Van_Leave = StateId.Retreat_Pursue,
	}

	public static class ENUM {
		public const int IdleMove = StateId.IdleMove;
		public const int TakeHit = StateId.Knockback;
	}

	// First of the ids that structures give the states they lend a unit (club deployment, ...).
	public const int GENERIC_USE_1 = StateId.ClubDeploy;

	protected DEObject_Unit owner;
	
	public UnitState(DEObject_Unit owner) {
		this.owner = owner;
		if (owner == null) {
			DEDebug.LogError("owner is null");
		}
	}
	
	protected virtual bool SetState(int stateId) {
		return owner.stateMachine.SetState(stateId);
	}
	
	public virtual void Update() {

	}

	public virtual void OnEnd(int nextStateId) {

	}
	
	public virtual void OnStart(int previousStateId) {
		
	}
}
