/// <summary>
/// Outcome of checking the hitpoints a client reports against the ones the replay computes.
/// </summary>
public enum DEHitpointVerificationResult
{
	Valid,
	Hacked,
	NeedMoreData,
}
