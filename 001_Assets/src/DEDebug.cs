using System;

/// Simple wrapper for Debug.Log, Debug.LogWarning and Debug.LogError.
public struct DEDebug
{
	public delegate void LogFunc( string message );
	/// backward compatibility with static unity functions
	public static LogFunc LogError = UnityEngine.Debug.LogError;
	public static LogFunc Log = UnityEngine.Debug.Log;
	public static LogFunc LogWarning = UnityEngine.Debug.LogWarning;

	public static void LogErrorWithStackTrace( string message ) {
		message = message + "\nStackTrace:\n" + System.Environment.StackTrace;
		LogError( message );
	}

}
