/// <summary>
/// The chopper's state ids (same slots as StateId.Chopper_*).
/// </summary>
public enum E_ChopperState
{
	Idle = StateId.Chopper_Idle,
	Aggressive = StateId.Chopper_Pursue_Target,
	Patrol = StateId.Chopper_Patrol,
	LandAndWait_Hangar = StateId.Chopper_Pursue_Helipad,
}
