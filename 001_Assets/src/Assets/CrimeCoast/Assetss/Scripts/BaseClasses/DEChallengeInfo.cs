/// <summary>
/// The messageData of a Challenge / ChallengeUpdate chat message: who challenged whom and, once the
/// challenge is taken, the battle and its destruction (read and written by reflection, field by field).
/// </summary>
public class DEChallengeInfo : DEObjectDataSerializable<DEChallengeInfo>
{
	public int challengeId;
	public string issuerName;
	public int issuerId = -1;
	public string challengedName;
	public int challengedId = -1;
	public int battleId = -1;
	public float totalDestruction = -1f;

	public DEChallengeInfo()
	{
	}

	public DEChallengeInfo(int challengeId, string issuerName, int issuerId, string challengedName, int challengedId)
	{
		this.challengeId = challengeId;
		this.issuerName = issuerName;
		this.issuerId = issuerId;
		this.challengedName = challengedName;
		this.challengedId = challengedId;
	}
}
