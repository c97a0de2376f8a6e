/// <summary>
/// Ranged pursuit that, every 60 update cycles, asks the sniper owner for a target. If the answer
/// differs from the current target, it retargets and switches to STATE_MELEE_PURSUE. A null answer
/// makes the next update idle.
/// </summary>
public class UnitState_Pursue_Distance_Sniper : UnitState_Pursue_Distance {
	private float cyclesToTryTarget;

	public UnitState_Pursue_Distance_Sniper( DEObject_Unit owner ) : base( owner ) {
	}
	
	public override void OnStart( int previousState ) {
		base.OnStart( previousState );
		
		cyclesToTryTarget = 60;
	}

	public override void Update() {
		base.Update();
		
		cyclesToTryTarget--;
		if ( cyclesToTryTarget <= 0 ) {
			cyclesToTryTarget = 60;
			DEObject newObject = ( owner as DEObject_Unit_Sniper ).FindTarget_Sniper();
			if ( newObject != owner.targetObject ) {
				owner.targetObject = newObject;
				SetState( DE.STATE_MELEE_PURSUE );
				return;
			}
		}
	}
}
