using System.Collections.Generic;

public static class DEPositiveIntegerStringList
{
	private const int safetyThreshold = 10000;
	private static List<string> list = new List<string>();

	/// <summary>
	/// Returns the string representation of an integer.
	/// To maximize performance, the string is cached on demand
	/// each time a new integer is required.
	/// </summary>
	public static string Get(int idx)
	{
		if (idx < list.Count)
		{
			return list[idx];
		}
		else
		{
			lock (list)
			{
				// Only indices below safetyThreshold are cached, so the list stays at 10000
				// entries; larger indices get a new string on each call.
				for (int i = list.Count; ( i <= idx ) && ( i < safetyThreshold ); ++i)
				{
					list.Add(i.ToString());
				}

				return ( idx < list.Count ) ? list[idx] : idx.ToString();
			}
		}
	}
}
