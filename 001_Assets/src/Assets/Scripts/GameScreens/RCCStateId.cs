/// <summary>
/// States of the replay camera controller.
/// </summary>
enum RCCStateId
{
	Idle,
	SelectTarget,
	FollowTarget,
	Hover,
}
