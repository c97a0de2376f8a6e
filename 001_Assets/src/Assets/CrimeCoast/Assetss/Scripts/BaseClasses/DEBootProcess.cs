/*
 * Runs the client's start-up sequence and reports when it has finished. Start resets shared
 * services and queues server requests for a player identity, server status and server time. The
 * response callbacks fill in the state those requests are waiting for. Callers then poll
 * isBootComplete, whose short-circuit chain runs the remaining one-time steps in a fixed order.
 * PercentageComplete reads the same flags to report progress. The player id and key live in
 * PlayerPrefs behind virtual accessors, so a subclass can store them elsewhere.
 */
using Priralin;
using System;
using UnityEngine;

public class DEBootProcess
{
	/// <summary>
	/// Static, so a later boot instance in the same run does not register the atlases again.
	/// </summary>
	private static bool atlasesRegistered = false;
	
	private bool loadedTextSpreadsheets;
	private bool initialisedInAppPurchases;
	private bool savedRoamingData;
	public bool isPlayersFirstSession;
	
	private bool serverStatusPassed;
	private DEServerConnection serverConnection;
	
	/// <summary>
	/// When false, maintenance and update responses only log a warning and never open a popup.
	/// </summary>
	protected bool showDialogs = true;

	/// <summary>
	/// Static like atlasesRegistered, so analytics is initialised at most once per run, however
	/// many boot instances are made.
	/// </summary>
	private static bool analyticsInitialised;
	
	public DEBootProcess(DEServerConnection serverConnection)
	{
		this.serverConnection = serverConnection;
	}
	
	/// <summary>
	/// The reset calls run before the three requests are queued, and the connection is started only
	/// after they are queued. initialisedInAppPurchases is not cleared here, so a second Start on
	/// the same instance skips that step.
	/// </summary>
	public void Start()
	{
		DERemoteSpreadsheets.Reset();

		DEBootProcess.RegisterAtlases();
		
		serverStatusPassed = false;
		savedRoamingData = false;
		serverConnection.Reset();
		
		CheckPlayerIdAndKey();
		RequestServerStatus();
		RequestTimeFromServer();
		serverConnection.Start();
		
		loadedTextSpreadsheets = false;
		
		DESocialPlatform.Init();
		VideoAds.Init();
	}
	
	/// <summary>
	/// Reads numbered config keys "register_atlas_0", "register_atlas_1" and so on, and stops at
	/// the first missing number. With keys 0, 1 and 3 present, only 0 and 1 are registered.
	/// </summary>
	public static void RegisterAtlases()
	{
		if (!DEBootProcess.atlasesRegistered)
		{
			DEDebug.Log("Registering atlases");
	
			for (int i = 0; Game.configFileContents.ContainsKey("register_atlas_" + i); i++)
			{
				UISystem.RegisterAtlas(Game.configFileContents.GetString("register_atlas_" + i));
			}
			
			DEBootProcess.atlasesRegistered = true;
		}
	}
	
	/// <summary>
	/// A new identity is requested only when PlayerPrefs lacks a valid id or key and the roaming
	/// profile cannot supply a positive id with a key. A roaming hit is copied back into
	/// PlayerPrefs so later reads find it. A roaming miss clears both values, and the -1 check
	/// below then triggers the request.
	/// </summary>
	private void CheckPlayerIdAndKey()
	{
		int gameStateId = GetGameStateId();
		string playerKey = GetPlayerKey();
		
		if (gameStateId == -1 || playerKey == null || playerKey.Length == 0)
		{
			if ( DERoamingProfileData.TryLoad(out gameStateId, out playerKey) && gameStateId > 0 && playerKey != null )
			{
				PlayerPrefs.SetString("playerKey",playerKey);
				PlayerPrefs.SetInt("HomeTownID",gameStateId);
			}
			else
			{
				gameStateId = -1;
				playerKey = null;
			}
		}

		if ( gameStateId == -1 )
		{
			if ( playerKey == null || playerKey.Length == 0 )
			{
				RequestNewPlayerIdAndKey();
			}
		}
	}

	/// <summary>
	/// The callback stores the id and key only when both "playerKey" and "worldId" are present.
	/// Until then GetGameStateId stays -1, which holds isBootComplete at false.
	/// </summary>
	private void RequestNewPlayerIdAndKey()
	{
		DEServerRequest serverRequest = new DEServerRequest();
		serverRequest.SetString("action", "new_game");
		serverRequest.SetString("deviceId", GetDeviceIdentifier());
		serverRequest.SetString("deviceModel", SystemInfo.deviceModel);
		serverRequest.SetString("IDFA", Game.GetIDFA());
		serverRequest.SetString("platform", UnityEngine.Application.platform.ToString());
		serverRequest.SetResponseCallback(delegate(DEObjectData data)
			{
				if (data != null && data.ContainsKey("playerKey") && data.ContainsKey("worldId"))
				{
					SetGameStateId(data.GetInt("worldId"));
					SetPlayerKey(data.GetString("playerKey"));
					this.isPlayersFirstSession = data.GetBool("isPlayersFirstSession", false);
				}
				else
				{ 
					DEDebug.LogError("Invalid response from server!");
				}
			});
		serverConnection.Enqueue(serverRequest);
	}
	
	public void RequestTimeFromServer()
	{	
		DEServerRequest serverRequest = new DEServerRequest();
		serverRequest.SetString("action", "timecheck");
		serverRequest.SetString("deviceId", GetDeviceIdentifier());
		serverRequest.SetString("deviceModel", SystemInfo.deviceModel);
		
		serverRequest.SetString("deviceLanguage", DELanguageSetting.CurrentLanguageId());
		serverRequest.SetDate("localTime", System.DateTime.Now);
		serverRequest.SetInt("bundleVersion", CurrentBundleVersion.versionAsInt);
		serverRequest.SetInt("bundleId", (int) DEBundleIdResolver.GetBundleId());
		serverRequest.SetString("IDFA", Game.GetIDFA());
		serverRequest.SetString("platform", UnityEngine.Application.platform.ToString());
		
		// ServerTime.hasTime is one of the conditions isBootComplete waits on. A missing game
		// settings block is only logged and does not stop boot.
		serverRequest.SetResponseCallback(delegate(DEObjectData response)
			{
				if (response.ContainsKey("serverDateTime"))
				{
					ServerTime.InitServerDateTime(response.GetDate("serverDateTime"));
				}
				else
				{
					DEDebug.LogError("Response doesn't contain servers time.");
				}
				
				bool unableToInitialiseGameSettings = true;
				if (response.ContainsKey("gameSettings_new"))
				{
					DEObjectData settingsData = response.GetData("gameSettings_new");
					if (settingsData != null)
					{
						DEGameSettings newGameSettings = DEGameSettings.FromData(settingsData);
						if (newGameSettings != null)
						{
							DE.InitSettings(newGameSettings);
							unableToInitialiseGameSettings = false;
						}
					}
				}

				if (response.ContainsKey("abtestdata"))
				{
					DEABTestManager.LoadTests(response.GetData("abtestdata"));
				}
				
				PopupWindow_Leaderboards.localCountryCode = response.GetString("countryCode");
				
				if (unableToInitialiseGameSettings)
				{
					DEDebug.LogError("Unable to initialise game settings!");
				}
			});
		serverConnection.Enqueue(serverRequest);
	}

	private void RequestServerStatus()
	{
		DEServerRequest serverRequest = new DEServerRequest();
		serverRequest.SetString("action", "server_status");
		// serverStatusPassed becomes true, and the remote spreadsheets are initialised from this
		// response, only on the plain path or after the player picks "later" on a non-forced
		// update. Maintenance, a forced update, or showDialogs being false leave boot stuck at
		// this step.
		serverRequest.SetResponseCallback(delegate(DEObjectData response)
			{     
				if (response.GetBool("maintenance"))
				{
					if (showDialogs)
					{
						PopupWindows.DisplayConfirmPopUp(UIText.Get("server_maintenance_t"), UIText.Get("server_maintenance_d"), new Action(delegate { GameScreen_Boot.GoTo(); }), 60,60,"okay_exclamation",new Action(delegate { GameScreen_Boot.GoTo(); }),true,true);
					}
					else
					{
						DEDebug.LogWarning("Server maintenance");
					}
				}
				else if (response.GetInt("gameVersion") > 81)
				{
					if (showDialogs)
					{
						// Picks which response key holds the store link. The checks are not
						// exclusive, so a later true flag overrides an earlier one, and the
						// Android key is the fallback.
						Action openStore = delegate { 
							string url = "url_android";
							if (Game.isAmazonStoreVersion) { 
								url = "url_amazon";              
							}
							if (Game.isBlueStacksVersion) { 
								url = "url_bluestacks";              
							}
							if (Game.isCafeBazaarVersion) 
							{ 
								url = "url_cafebazaar";              
							}
							if (Game.isMaysalwardVersion) { 
								url = "url_maysalward";
							}
		                    
							string bundleUrl = response.GetString(url);
		                    
		                    
							Application.OpenURL(bundleUrl);
							GameScreen_Boot.GoTo();
						};
						// Forced case: both buttons open the store and return to the boot screen,
						// and the boot process does not resume.
						if (response.GetInt("minimumSupportedClientVersion") > 81)
						{
							PopupWindows.DisplayConfirmPopUp(UIText.Get("new_version_t"), UIText.Get("new_version_d", Game.gameName), new Action(delegate
							{
								openStore(); }), 60, 60, "okay_exclamation", new Action(delegate
								{ openStore();
								}),true,true);
						}
						else
						{
							Action resumeBootProcess = delegate
							{
								serverStatusPassed = true;
								DERemoteSpreadsheets.Init(response);
							};

							// "later" shows a notice first, and either button on that notice
							// resumes boot.
							PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("new_version_t"), UIText.Get("new_version_dont_force"), new Action(delegate { openStore(); }), 60, 60, "yes", "later", new Action(delegate
							{
								PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("notice_lower_version"), resumeBootProcess, 90, 90, "okay", resumeBootProcess,true,true);
							}),true,true);
						}
					}
					else
					{
                       DEDebug.LogWarning("An update is available!");
					}
				}
				else
				{
					serverStatusPassed = true;
					DERemoteSpreadsheets.Init(response);
				}
		});
		serverConnection.Enqueue(serverRequest);
	}
	
	/// <summary>
	/// This is meant to be polled. The error popup opens only when no "popUpWindow" control exists,
	/// which keeps repeated polls from stacking popups. "continue" sets forceUseLocalSpreadsheets
	/// and "exit" quits. Because &amp;&amp; short-circuits, the one-time steps near the end run
	/// only after every earlier condition holds. For example, text spreadsheets load only after the
	/// remote spreadsheets finish, and roaming data is saved only once an id and key exist.
	/// </summary>
	public bool isBootComplete
	{
		get
		{
			if (DERemoteSpreadsheets.initialisationError &&
                Game.uiSafeArea.FindControl<UIControl_Container>("popUpWindow") == null)
			{
                PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("error"), UIText.Get("error_updating_game_data"), new Action(delegate { DERemoteSpreadsheets.forceUseLocalSpreadsheets = true; }), 60, 60, "continue", "exit", new Action(delegate { Application.Quit(); }),true,true);
				return false;
			}
			
			int gameStateId = GetGameStateId();
			string playerKey = GetPlayerKey();
	
			if (!DERemoteSpreadsheets.initialisationError &&
				gameStateId != -1 && 
				playerKey != null && 
				DESocialPlatform.IsAuthenticationComplete() &&
				InitialiseAnalytics() && 
				ServerTime.hasTime && 
				serverStatusPassed && 
                DERemoteSpreadsheets.UpdateInitialise() && 
				LoadTextSpreadsheets() && 
				InitialiseInAppPurchases() &&
				this.SaveRoamingData())
			{
				return true;
			}
			return false;
		}
	}

	public bool InitialiseAnalytics()
	{
		if (!DEBootProcess.analyticsInitialised)
		{
			Analytics.Init(Game.configFileContents);
			DEBootProcess.analyticsInitialised = true;
		}
		
		return true;
	}
	
	/// <summary>
	/// Ten checks each add one and append a letter, and the total is divided by 10. With
	/// spreadsheets ready and an id and key present, the result is 0.3 with "ABC". A "1" is
	/// appended on a spreadsheet error but adds nothing to the fraction.
	/// </summary>
	public float PercentageComplete(out string percentageString)
	{
		float percentageComplete = 0;
		int tempGameStateId = GetGameStateId();
		string tempPlayerKey = GetPlayerKey();
		
		percentageString = string.Empty;
		
		if (DERemoteSpreadsheets.UpdateInitialise())
		{
			percentageComplete++;
			percentageString += "A";
		}
		
		if (tempGameStateId != -1)
		{	
			percentageComplete++;
			percentageString += "B";
		}
		
		if (tempPlayerKey != null)
		{
			percentageComplete++;
			percentageString += "C";
		}
		
		if (DESocialPlatform.IsAuthenticationComplete())
		{
			percentageComplete++;
			percentageString += "D";
		}
		
		if (analyticsInitialised)
        {
			percentageComplete++;
            percentageString += "E";
        }

		if (ServerTime.hasTime)
		{
			percentageComplete++;
			percentageString += "F";
		}

		if (serverStatusPassed)
		{
			percentageComplete++;
			percentageString += "G";
		}
		
		if (loadedTextSpreadsheets)
		{
			percentageComplete++;
			percentageString += "H";
		}
		
		if (initialisedInAppPurchases)
		{
			percentageComplete++;
			percentageString+="I";
		}

		if (savedRoamingData)
		{
			percentageComplete++;
			percentageString+="J";
		}

        if (DERemoteSpreadsheets.initialisationError)
        {
            percentageString += "1";
        }
		
		return percentageComplete/10f;
	}

	
	
	
	protected virtual string GetDeviceIdentifier()
	{
		return Game.GetDeviceIdentifier();
	}
	
	protected virtual void SetGameStateId(int gameStateId)
	{
		PlayerPrefs.SetInt("HomeTownID", gameStateId);
	}
	
	protected virtual void SetPlayerKey(string playerKey)
	{
		PlayerPrefs.SetString("playerKey", playerKey);
	}
	
	protected virtual string GetPlayerKey()
	{
		// Null is the default when no key is stored, and CheckPlayerIdAndKey treats null and empty
		// as missing.
		return PlayerPrefs.GetString("playerKey", null);
	}
	
	protected virtual int GetGameStateId()
	{
		// -1 is the "no identity" value tested throughout this class.
		return PlayerPrefs.GetInt("HomeTownID", -1);
	}
	
	private bool LoadTextSpreadsheets()
	{
	   // Runs on every call that reaches this point in the chain. Only the steps inside the flag
	   // check are one-time.
	   DENewsItemList.Reset();
		if (!loadedTextSpreadsheets)
		{
			SpreadsheetCache.Reset();
            UIText.Init(SpreadsheetCache.GetByName("Text_GameText"), DELanguageSetting.CurrentLanguageId);
			UIText.LoadAdditionalText(SpreadsheetCache.GetByName("Text_Objectives"));
			DEVulgarityFilter.Load();
			loadedTextSpreadsheets = true;
		}
		return true;
	}
	
	private bool InitialiseInAppPurchases()
	{
		if (!initialisedInAppPurchases)
		{
			GameInAppPurchaseManager.Init();
			initialisedInAppPurchases = true;
		}
		return true;	
	}
	
	private bool SaveRoamingData()
	{
		if (!savedRoamingData)
		{
			// Copies the current PlayerPrefs identity into the roaming profile that
			// CheckPlayerIdAndKey falls back on in a later session.
			DERoamingProfileData.Save(GetGameStateId(), GetPlayerKey());
			savedRoamingData = true;
		}
		return true;
	}
}
