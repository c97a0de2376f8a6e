/*
 * Thin static wrappers over Unity's PlayerPrefs that store ints, floats and strings between app
 * sessions. Reads pass straight through with a caller-supplied default. Every write, delete, save
 * and clear can first echo its key to the Unity console when logSets is on.
 */
using UnityEngine;

/// <summary>
/// simple wrappers for saving data between app sessions from Unity's PlayerPrefs
/// </summary>
public static class PersistentData
{
	/// <summary>
	/// When true, each mutating call logs its operation name and key, but not the value, before
	/// touching PlayerPrefs.
	/// </summary>
	public static bool logSets = false;

	public static void SetInt(string key, int v)
	{
		if (logSets)
		{
			Debug.Log("SetInt " + key);
		}
		PlayerPrefs.SetInt(key, v);
	}

	public static int GetInt(string key, int defaultValue = 0)
	{
		return PlayerPrefs.GetInt(key, defaultValue);
	}

	public static void SetFloat(string key, float v)
	{
		if (logSets)
		{
			Debug.Log("SetFloat " + key);
		}
		PlayerPrefs.SetFloat(key, v);
	}

	public static float GetFloat(string key, float defaultValue = 0)
	{
		return PlayerPrefs.GetFloat(key, defaultValue);
	}

	public static void SetString(string key, string v)
	{
		if (logSets)
		{
			Debug.Log("SetString " + key);
		}
		PlayerPrefs.SetString(key, v);
	}

	public static string GetString(string key, string defaultValue = null)
	{
		return PlayerPrefs.GetString(key, defaultValue);
	}

	public static bool HasKey(string key)
	{
		return PlayerPrefs.HasKey(key);
	}

	public static void DeleteKey(string key)
	{
		if (logSets)
		{
			Debug.Log("DeleteKey " + key);
		}
		PlayerPrefs.DeleteKey(key);
	}

	/// <summary>
	/// Writes all pending PlayerPrefs changes to storage right away.
	/// </summary>
	public static void Save()
	{
		if (logSets)
		{
			Debug.Log("Save ");
		}
		PlayerPrefs.Save();
	}

	public static void DeleteAll()
	{
		if (logSets)
		{
			Debug.Log("DeleteAll ");
		}
		PlayerPrefs.DeleteAll();
	}
}
