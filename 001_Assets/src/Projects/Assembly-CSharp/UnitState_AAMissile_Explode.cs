/*
 * Acts on the first update: it creates an explosion at the owner's 3D position, scaled by the
 * missile's damage and with a damage type chosen by side, then removes the owner from the world.
 */
using UnityEngine;

public class UnitState_AAMissile_Explode : UnitState_Airplane {
	public const int instanceId = StateId.Idle;
	public UnitState_AAMissile_Explode(DEObject_Unit owner) : base(owner) {
	}
	
	public override void Update () {
		base.Update ();
		
		float damage = ((DEObject_Unit_Air_Airplane_AAMissile)owner).damage;
		
		int damageType = 0;
		if (owner.friendly) {
			damageType = 18;
		} else {
			damageType = 37;
		}
		
		DEExplosion.Create(
			airplane.world,
			airplane.position3D,
			damage,2.0f,
			"Effects/AAMissileExplosion",
			"aamissile_explode",
			true,
			damageType,
			airplane,
			false,
			true,
			false,
			0.0f);
			
		airplane.RemoveFromWorld();
	}
}
