/*
 * Loads a parsed config, points the Spreadsheet loader at Unity Resources and starts ServerTime.
 * After that, a MonoBehaviour's per-frame call to Update drives Messaging, ServerTime and any
 * registered callbacks. Init must run first for GetConfig to return a config.
 */
using System;
using UnityEngine;

using Priralin;

public class Middleware
{
	private static ConfigFileContents sConfig;
	public static bool logging = true;
	
	public delegate void UpdateDelegate();
	private static UpdateDelegate updateDelegate;

	// Update() gets called by a Unity-MonoBehavior, and we need to remember that
	// MonoBehavior so that we can attach StartCoroutine() to it when needed
	private static MonoBehaviour _lastCallingMonoBehaviour;
	public static MonoBehaviour lastCallingMonoBehaviour
	{
		get
		{
			return _lastCallingMonoBehaviour;
		}
	}

	private static bool _initialised = false;
	public static bool initialised => _initialised;

	public static void Init(string configFilePath)
	{
		ConfigFileContents config = ConfigFileParser.ParseTextResource(configFilePath, null);
		Init(config);
	}

	public static void InitSpreadsheetSystem()
	{
		Spreadsheet.reportError = Debug.LogError;
		Spreadsheet.loadStringFromResource = (resourcePath) =>
		{
			var textAsset = Resources.Load(resourcePath) as TextAsset;
			return textAsset != null ? textAsset.text : null;
		};
	}

	/// <summary>
	/// Spreadsheet hooks are installed before the null check, so they are in place even when the
	/// config is rejected and initialised stays false.
	/// </summary>
	public static void Init(ConfigFileContents config)
	{
		InitSpreadsheetSystem();
		
		if (config == null)
		{
			LogError("Invalid middleware config");
			return;
		}
		sConfig = config;

		// base64PublicKey
		string key = config.GetString("googleplay_publickey");
		
		// trim whitespace from the key
		key = key.Trim();
		
		_initialised = true;
		
		ServerTime.Init(config);
	}

	public static ConfigFileContents GetConfig()
	{
		if (sConfig == null)
		{
			LogError("Middleware was not initialised!");
		}

		return sConfig;
	}
	
	/// <summary>
	/// The caller is stored before anything else runs, so code reached from this update already
	/// sees it through lastCallingMonoBehaviour; registered delegates run last.
	/// </summary>
	public static void Update(MonoBehaviour monoBehaviour)
	{
		_lastCallingMonoBehaviour = monoBehaviour;
		
		Messaging.Update();
		ServerTime.Update();

		if (updateDelegate != null)
		{
			updateDelegate();
		}
	}
	
	/// <summary>
	/// Delegates combine, so adding the same method twice makes it run twice per update, and each
	/// removal takes out one occurrence.
	/// </summary>
	public static void AddUpdateDelegate(UpdateDelegate d)
	{
		updateDelegate += d;
	}

	public static void RemoveUpdateDelegate(UpdateDelegate d)
	{
		updateDelegate -= d;
	}
	
	public static void Log(string s)
	{
		if (logging) Debug.Log(s);
	}
	
	public static void LogError(string s)
	{
		if (logging) Debug.LogError(s);
	}
	
	public static void LogWarning(string s)
	{
		if (logging) Debug.LogWarning(s);
	}
}
