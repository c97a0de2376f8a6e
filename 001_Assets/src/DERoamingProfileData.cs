/// <summary>
/// TryLoad always reports no saved profile, giving -1 and null; Save stores nothing.
/// </summary>
public class DERoamingProfileData
{
	public DERoamingProfileData() {
	}
	
	public static bool TryLoad(out int gameStateId, out string playerKey) {
		gameStateId = -1;
		playerKey = null;
		return false;
	}
	
	public static void Save(int gameStateId, string playerKey) {
	}
}
