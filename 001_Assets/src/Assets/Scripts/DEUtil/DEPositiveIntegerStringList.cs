using System.Collections.Generic;

public static class DEPositiveIntegerStringList {
	private const int safetyThreshold = 10000;
	
	private static List<string> list = new List<string>();

	public static string Get( int idx ) {
		// First, try out unlocked
		if( idx < list.Count ) {
			return list[idx];
		}
		// Now, lock and add remaining
		lock( list ) {
			for( int i = list.Count; i <= idx && i < safetyThreshold; i++ ) {
				list.Add( i.ToString() );
			}
			return list[idx];
		}
	}
}
