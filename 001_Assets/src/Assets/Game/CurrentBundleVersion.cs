/// <summary>
/// Holds the bundle version as a fixed string; versionAsInt parses it on each read and yields 0 if
/// the parse fails.
/// </summary>
public static class CurrentBundleVersion
{
	public static int versionAsInt
	{
		get
		{
			int result = 0;
			int.TryParse(CurrentBundleVersion.version, out result);
			return result;
		}
	}

	public static readonly string version = "330";
}
