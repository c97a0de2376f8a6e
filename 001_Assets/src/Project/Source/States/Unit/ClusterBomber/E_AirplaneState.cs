/// <summary>
/// State ids of the airplanes (same slots as StateId).
/// </summary>
public enum E_AirplaneState
{
	PursuePosition = StateId.ClusterBomber_Pursue,
}
