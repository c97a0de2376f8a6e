using UnityEngine;

public class StateId {
    public const int Idle = 0;
    public const int Idle_WithDelay = 1;
    public const int Idle_Sheltered = 2;
    public const int Idle_Home = 3;
    public const int Attack = 4;
    public const int EffectiveAttack = 5;
    public const int Pursue = 6;
    public const int Pursue_Position = 7;
    public const int TakeCover = 8;
    public const int IdleMove = 9;
    public const int Dead = 10;
    public const int Deploy = 11;
    public const int Build = 12;
    public const int Defeated = 13;
    public const int Victorious = 14;
    public const int Retreat = 15;
    public const int Retreat_Attack = 16;
    public const int Retreat_Pursue = 17;
    public const int Knockback = 18;
    public const int Jailed = 19;
    public const int JailedMove = 20;
    public const int ClubDeploy = 21;
    public const int HouseDeploy = 22;
    public const int SpecialAbility = 23;
    public const int Die = 24;
    public const int Patrol = 25;
    public const int TryToDock = 26;
    public const int Berserk = 27;
    public const int Bitten = 28;
    public const int Poisoned = 29;
    public const int Dancing = 30;

    // The same slots under the names the unit classes use.
    public const int Idle_Move = IdleMove;
    public const int Pursue_Distance = Pursue;
    public const int AttackFormation_Distance = Attack;
    public const int Attack_Distance = EffectiveAttack;
    public const int RetreatAttack = Retreat_Attack;
    public const int RetreatPursue = Retreat_Pursue;
    public const int Biker_Rage = SpecialAbility;
    public const int Biker_Berserk = Berserk;
    public const int Chopper_Idle = Idle;
    public const int Chopper_Pursue_Target = Pursue;
    public const int Chopper_Die = Dead;
    public const int Chopper_Patrol = Patrol;
    public const int Chopper_Pursue_Helipad = TryToDock;
    public const int ClusterBomber_Pursue = Pursue;
    public const int Planning_Step = Idle;
    public const int IdleAtHome = Idle_Home;
    public const int Toucan_Pursue = Pursue;
    
    public const int MAX = 31;
}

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
