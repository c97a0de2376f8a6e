using UnityEngine;

public class UnitState_Chopper_Die : UnitState_Chopper
{
	public UnitState_Chopper_Die(DEObject_Unit_Air_Airplane_Propeller_Chopper owner) : base(owner) { }

	/// <summary>
	/// Reassigned every frame, so the dying input replaces any earlier input.
	/// </summary>
	public override void Update()
	{
		// Spin and fall to the ground.
		chopper.input = new Vector4(7.5f,0,0,-0.75f);
		base.Update();
	}
}
