/*
 * After the airplane base update, steers toward targetHeight by setting the vertical input from
 * the height error.
 */
using UnityEngine;

public class UnitState_Chopper_Flying : UnitState_Chopper
{
	public float targetHeight = 5.0f;
    public const float defaultFlightHeight = 5.0f;

    public UnitState_Chopper_Flying(DEObject_Unit_Air_Airplane_Propeller_Chopper owner ) : base(owner)
	{}

	public override void OnStart (int previousStateId)
	{
		base.OnStart (previousStateId);
	}

    public override void Update()
    {
        base.Update();

        // Uses a 0.01 dead band and clamps the error, so climbing goes up to 1 and descending only
        // to -0.25. For example, at z 3 the error of 2 gives a full climb of 1.0.
        if (DEMath.Abs(chopper.position3D.z - targetHeight) > 0.01f)
            chopper.input.w = DEMath.Clamp(targetHeight - chopper.position3D.z, -0.25f, 1.0f);
    }
}
