/*
 * Serves as the scene-level MonoBehaviour that boots the client, holds the registry of game
 * screens and drives the per-frame subsystems. Start creates the server connection and the UI
 * root, sets up the spreadsheet and audio hooks, registers the screens and then picks the first
 * one. Screens can therefore rely on uiSafeArea and serverConnection already existing when they
 * are activated. ActivateScreen switches screens through OnDeactivate and OnActivate, and Unity
 * callbacks (Update, OnGUI, focus, pause, quit) are passed on to the current screen. Store-variant
 * flags are probed lazily from Resources marker assets, cached in static fields and read by other
 * classes to choose keys, textures and languages.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using AdditionalPlugins;
using CrimeCoastWindowsPlugins;
using Priralin;
using UnityEngine;

public class Game : MonoBehaviour
{
    /// <summary>
    /// Set to true by its initialiser and not assigned anywhere in this class; releaseBuild exposes
    /// it read-only.
    /// </summary>
    private static bool _releaseBuild = true;
    public static bool releaseBuild
    {
        get { return _releaseBuild; }
    }

    /// <summary>
    /// Root of the UI tree built in InitUISystem. Update ticks it each frame and
    /// uiCurrentInteractionPriority reads it, so both depend on Start having run.
    /// </summary>
    private static UI uiRoot = null;
    /// <summary>
    /// Both draw-call controls are created from the same "ui0DrawCall" definition. _uiDrawCall sits
    /// under uiRoot and _safeArea is nested inside it, and only the safe-area one carries the
    /// handler that fits it to the device safe-area bounds.
    /// </summary>
    private static UIControl_DrawCall _safeArea = null;
    private static UIControl_DrawCall _uiDrawCall = null;

    public static UIControl_DrawCall uiDrawCall
    {
        get { return _uiDrawCall; }
    }

    public static UIControl_DrawCall uiSafeArea
    {
        get { return _safeArea; }
    }

    private static GameScreenId _currentScreenId = GameScreenId.INVALID;
    private static GameScreen _currentScreen = null;
    /// <summary>
    /// Filled in Start through InitAndAddScreen. Dictionary.Add throws on a repeated key, so each
    /// GameScreenId can be registered only once.
    /// </summary>
    private static Dictionary<GameScreenId, GameScreen> gameScreens = new Dictionary<GameScreenId, GameScreen>();

    /// <summary>
    /// Inspector toggles that let Update skip, each on its own, the current screen's Update, the UI
    /// tree update or the screen's LateUpdate.
    /// </summary>
    public bool uiUpdateEnabled = true;
    public bool gameUpdateEnabled = true;
    /// <summary>
    /// When set and offline mode is off, Start shows the news popup instead of going to the boot
    /// screen.
    /// </summary>
    public bool testNewsWindow = false;

    public bool lateUpdateEnabled = true;

    public static GameScreen currentScreen
    {
        get { return _currentScreen; }
    }

    public static GameScreenId currentScreenId
    {
        get { return _currentScreenId; }
    }

    public static String gameName
    {
        get
        {
            return UIText.Get("game_name");
        }
    }

    private static DEGameState _lastKnownHomeTown;
    public static DEGameState lastKnownHomeTown
    {
        get { return _lastKnownHomeTown; }
    }

    /// <summary>
    /// True when none of the four listed marker flags is set. isMimemexVersion is not consulted
    /// here, so a build with only that marker still counts as this variant.
    /// </summary>
    public static bool isGooglePlayVersion
    {
        get
        {
            return !isAmazonStoreVersion
                   && !isCafeBazaarVersion
                   && !isBlueStacksVersion
                   && !isMaysalwardVersion;
        }
    }

    /// <summary>
    /// Each store flag follows the same pattern. The first read loads a marker asset from Resources
    /// and records whether it exists, and the _initted flag lets later reads skip Resources.Load.
    /// </summary>
    private static bool isAmazonStoreVersion_initted = false;
    private static bool _isAmazonStoreVersion = false;

    public static bool isAmazonStoreVersion
    {
        get
        {
            if (isAmazonStoreVersion_initted) {
                return _isAmazonStoreVersion;
            }

            _isAmazonStoreVersion = Resources.Load("Config/AmazonStoreVersion") != null;

            isAmazonStoreVersion_initted = true;
            // Re-reads the property, which now takes the cached branch because the _initted flag
            // was just set.
            return isAmazonStoreVersion;
        }
    }

    private static bool isBlueStacksVersion_initted = false;
    private static bool _isBlueStacksVersion = false;

    public static bool isBlueStacksVersion
    {
        get
        {
            if (isBlueStacksVersion_initted) {
                return _isBlueStacksVersion;
            }

            _isBlueStacksVersion = Resources.Load("Config/BlueStacksVersion") != null;

            isBlueStacksVersion_initted = true;
            return isBlueStacksVersion;
        }
    }

    private static bool isCafeBazaarVersion_initted = false;
    private static bool _isCafeBazaarVersion = false;

    public static bool isCafeBazaarVersion
    {
        get
        {
            if (isCafeBazaarVersion_initted) {
                return _isCafeBazaarVersion;
            }

            _isCafeBazaarVersion = Resources.Load("Config/CafeBazaarVersion") != null;

            isCafeBazaarVersion_initted = true;
            return isCafeBazaarVersion;
        }
    }

    private static bool isMaysalwardVersion_initted = false;
    private static bool _isMaysalwardVersion = false;

    public static bool isMaysalwardVersion
    {
        get
        {
            if (isMaysalwardVersion_initted) {
                return _isMaysalwardVersion;
            }

            _isMaysalwardVersion = Resources.Load("Config/MaysalwardVersion") != null;

            isMaysalwardVersion_initted = true;
            return isMaysalwardVersion;
        }
    }

    private static bool isMimemexVersion_initted = false;
    private static bool _isMimemexVersion = false;

    public static bool isMimemexVersion
    {
        get
        {
            if (isMimemexVersion_initted) {
                return _isMimemexVersion;
            }

            _isMimemexVersion = Resources.Load("Config/MimemexVersion") != null;

            isMimemexVersion_initted = true;
            return isMimemexVersion;
        }
    }

    /// <summary>
    /// Groups the isMaysalwardVersion and isCafeBazaarVersion variants. The boot screen uses it to
    /// pick the splash texture and to leave out the seasonal theme.
    /// </summary>
    public static bool isMiddleEasternVersion
    {
        get
        {
            return isMaysalwardVersion || isCafeBazaarVersion;
        }
    }

    /// <summary>
    /// Flags are checked in a fixed order, so the first match wins. For example, with both
    /// isBlueStacksVersion and isAmazonStoreVersion true the result is "MafiaWars". If no flag is
    /// set the result is "Play".
    /// </summary>
    public static string buildStoreId
    {
        get
        {
            if (Game.isBlueStacksVersion) {
                return "MafiaWars";
            }
            if (Game.isAmazonStoreVersion) {
                return "Amazon";
            }
            if (Game.isCafeBazaarVersion) {
                return "CafeBazaar";
            }
            if (Game.isMaysalwardVersion) {
                return "Maysalward";
            }

            return "Play";
        }
    }

    /// <summary>
    /// Stored in PlayerPrefs under "gameOfflineMode" as 1 or 0. Start reads it to decide whether to
    /// skip the boot screen and open the home town directly.
    /// </summary>
    public static bool offlineMode
    {
        get
        {
            return PlayerPrefs.GetInt("gameOfflineMode", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("gameOfflineMode", value ? 1 : 0);
        }
    }

    private static DEServerConnection _serverConnection;
    public static DEServerConnection serverConnection
    {
        get { return _serverConnection; }
    }

    private static ConfigFileContents _configFileContents;
    public static ConfigFileContents configFileContents
    {
        // Parses the Config/Config text resource on first access and caches the result. If the
        // parse returns null, the next access parses again.
        get {
            if (_configFileContents != null) {
                return _configFileContents;
            }

            _configFileContents = ConfigFileParser.ParseTextResource("Config/Config");

            return _configFileContents;
        }
    }

    /// <summary>
    /// Log-only callbacks for the AGSClient events subscribed in Start.
    /// </summary>
    private void GameCircleServiceNotReadyHandler()
    {
        Debug.Log("Service is not ready");
    }

    private void GameCircleServiceReadyHandler(string s)
    {
        Debug.Log("Service is ready: " + s);
    }

    private void Start()
    {
        DEDebug.Log("isAmazonStoreVersion=" + isAmazonStoreVersion);

        // Only the isAmazonStoreVersion variant spawns the manager object from Resources and
        // initialises AGSClient.
        if (isAmazonStoreVersion) {
            DEDebug.Log("Adding GameCircleManager GameObject");
            Instantiate(Resources.Load("Other/AmazonGameCircleManager"));

            AGSClient.ServiceReadyEvent += new System.Action(GameCircleServiceNotReadyHandler);
            AGSClient.ServiceNotReadyEvent += new System.Action<string>(GameCircleServiceReadyHandler);
            AGSClient.Init(true, true, false);
        }

        DEClientNotificationManager.Init();

        // An invariant culture on the main thread makes number formatting and parsing, such as
        // float.TryParse in the purchase price helpers, independent of the device locale. For
        // example, 1.5 stays "1.5" rather than "1,5".
        System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

        // The session receives a callback for fatal connection errors. It closes any open popups
        // and offers two choices: retry, which re-activates the boot screen, or exit, which quits
        // the app.
        ClientSession session = new ClientSession(
            (title, message) => {
                PopupWindows.CloseAllPopUpWindows();
                PopupWindows.DisplayConfirmPopUpWithTwoOptions(
                    title,
                    message,
                    GameScreen_Boot.GoTo,
                    60,
                    60,
                    "retry",
                    "exit",
                    new System.Action(delegate
                    {
                        DEDebug.Log("Quitting App");
                        Application.Quit();
                    })
                );
            }
        );

        // The recorder connection is chosen only when the DE.RecordStressTest pref is 1. Update
        // calls serverConnection.Update every frame, so one of the two must be created here.
        if (PlayerPrefs.GetInt("DE.RecordStressTest") == 1) {
            _serverConnection = new DEServerConnectionRecorder(session);
        } else {
            _serverConnection = new DEServerConnection(session);
        }

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        Application.targetFrameRate = 60;

        // Turning off GUILayout for this MonoBehaviour skips Unity's layout pass before OnGUI; the
        // overlays drawn in OnGUI use explicit Rects.
        useGUILayout = false;

        // Config, spreadsheet loading and the framework bindings are set up before InitUISystem,
        // which reads the Text_GameText sheet through SpreadsheetCache.
        BuildVersionChecker.Init(configFileContents);
        FBManager.Init();
        Middleware.InitSpreadsheetSystem();
        Priralin.Spreadsheet.loadStringFromResource = DERemoteSpreadsheets.LoadStringFromResource;

        SpriteAnimPlayer.playAudioClipFunc = AudioManager.Play;

        DEFrameworkBindings.Init();

        InitUISystem();

        DEClientBindings.Init();

        // Each screen's Init runs here once, before any screen is activated. An id without an
        // entry cannot be reached through ActivateScreen.
        InitAndAddScreen(GameScreenId.Boot, new GameScreen_Boot());
        InitAndAddScreen(GameScreenId.Load, new GameScreen_Load());
        InitAndAddScreen(GameScreenId.Town_Home, new GameScreen_Town_Home());
        InitAndAddScreen(GameScreenId.Town_Visit, new GameScreen_Town_Visit());
        InitAndAddScreen(GameScreenId.Town_Battle, new GameScreen_Town_Battle_Attack());
        InitAndAddScreen(GameScreenId.Town_BattleReplay, new GameScreen_Town_Battle_Replay());
        InitAndAddScreen(GameScreenId.Town_BattleSinglePlayer, new GameScreen_Town_Battle_Attack_SinglePlayer());
        InitAndAddScreen(GameScreenId.Town_Intro, new GameScreen_Town_Battle_Attack_Intro());
        InitAndAddScreen(GameScreenId.CityPlannerSelector, new GameScreen_CityPlannerSelector());
        InitAndAddScreen(GameScreenId.Town_CityPlanner, new GameScreen_Town_CityPlanner());

        AudioManager.Init("Audio/AudioConfig");

        // Offline mode seeds server time from the local clock, resets messaging and chat,
        // registers atlases and opens the home town, skipping boot entirely. testNewsWindow
        // applies only when offline mode is off.
        if (offlineMode == true) {
            ServerTime.InitServerDateTime(DateTime.Now);
            DEMessageClient.Reset();
            DEChatClientManager.Reset();
            DEBootProcess.RegisterAtlases();
            GameScreen_Town_Home.GoTo();
        } else if (testNewsWindow) {
            PopupWindow_News.enableNewsTabNextTime = true;
            PopupWindow_News.Display();
        } else {
            GameScreen_Boot.GoTo();
        }

        DEQualitySettings.AutoSetup();
    }

    /// <summary>
    /// A null screen is ignored. A non-null screen is initialised before it is stored, so a
    /// duplicate id throws from Dictionary.Add after Init has already run.
    /// </summary>
    public static void InitAndAddScreen(GameScreenId id, GameScreen s)
    {
        if (s != null) {
            s.Init();
            gameScreens.Add(id, s);
        }
    }

    /// <summary>
    /// The language is resolved first, and forced to Arabic for isMaysalwardVersion, because
    /// UIText.Init loads the strings for the current language id. UI config files are registered
    /// before any control is created by name.
    /// </summary>
    private void InitUISystem()
    {
        DELanguageSetting.InitDefaultLanguage();

        if (isMaysalwardVersion) {
            DELanguageSetting.SetLanguageById("language_arabic");
        }

        UIText.Init(SpreadsheetCache.GetByName("Text_GameText"), DELanguageSetting.CurrentLanguageId);
        UIControlInfo.zOffsetFunc = RenderZOffsets.ZOffsetFunc;

        ReadUIConfigFiles();

        uiRoot = new UI();

        _uiDrawCall = UISystem.CreateControl<UIControl_DrawCall>("ui0DrawCall");
        _safeArea = UISystem.CreateControl<UIControl_DrawCall>("ui0DrawCall");
        uiSafeArea.AddHandler(new UIHandler_AdjustToSafeAreaBounds());

        // The resulting tree is uiRoot, then uiDrawCall, then uiSafeArea. Screens such as boot add
        // their controls to uiSafeArea.
        uiDrawCall.Add(uiSafeArea);
        uiRoot.Add(uiDrawCall);
        _uiDrawCall.GetGameObject().layer = 5;
    }

    public static int uiCurrentInteractionPriority
    {
        get {
            return uiRoot.currentInteractionPriority;
        }
    }

    private void ReadUIConfigFiles()
    {
        UISystem.RegisterConfig("UI/UIDefs");
        UISystem.RegisterConfig("UI/MainUI");
        UISystem.RegisterConfig("UI/MapUI");
        UISystem.RegisterConfig("UI/GCUIDefs");
        UISystem.RegisterConfig("UI/HUDUI");
        UISystem.RegisterConfig("UI/MafiaWarsUI");
    }

    public static void SetLastKnownHomeTown(DEGameState t)
    {
        _lastKnownHomeTown = t;
    }

    /// <summary>
    /// For an unknown id this logs, returns false and leaves the current screen untouched.
    /// Otherwise the old screen's OnDeactivate runs before the fields change and the new screen's
    /// OnActivate runs after, so during OnActivate the new screen is already currentScreen.
    /// Activating the current id deactivates and reactivates the same instance; the
    /// connection-error retry relies on this, because Boot's OnActivate resets its boot process.
    /// </summary>
    public static bool ActivateScreen(GameScreenId id)
    {
        GameScreen nextScreen = null;

        if (gameScreens.ContainsKey(id) == true) {
            nextScreen = gameScreens[id];
        }

        if (nextScreen == null) {
            Debug.LogError("Invalid screen: " + id);
            return false;
        }

        if (_currentScreen != null) {
            _currentScreen.OnDeactivate();
        }

        _currentScreen = nextScreen;
        _currentScreenId = id;

        nextScreen.OnActivate();

        return true;
    }

    private void OnApplicationFocus(bool gained)
    {
        if (currentScreen != null) {
            currentScreen.OnApplicationFocus(gained);
        }
    }

    /// <summary>
    /// The current screen is notified first. On pause with an established session, a user_offline
    /// request is queued and flushed at once rather than on a later Update, and local notifications
    /// are rescheduled from lastKnownHomeTown.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (currentScreen != null) {
            currentScreen.OnApplicationPause(pause);
        }

        if (pause && Game.serverConnection != null && Game.serverConnection.SessionEstablished()) {
            DEServerRequest outgoingMessage = new DEServerRequest();
            outgoingMessage.SetString("action", "user_offline");
            Game.serverConnection.Enqueue(outgoingMessage);
            Game.serverConnection.ForceFlushConnection();

            DELocalNotificationScheduler.RescheduleNotifications(lastKnownHomeTown);
        }

        // Resuming cancels the scheduled local notifications. The purchase manager is told about
        // both pause and resume.
        if (pause == false)
        {
            DELocalNotificationScheduler.CancelAll();
        }
        
        GameInAppPurchaseManager.OnApplicationPause(pause);
    }

    
    /// <summary>
    /// Each frame runs in this order: screen Update, UI tree update, screen LateUpdate, server time
    /// and connection, purchases, audio positioned from the map camera, map clamping, version
    /// checks, FPS counter and finally UISystem.Update. The "Update" profiler section closes before
    /// the purchase step, so the steps from there on are not timed under it.
    /// </summary>
    private void Update()
    {
        Profiler.StartSection("Update");

        if (gameUpdateEnabled && currentScreen != null) {
            Profiler.StartSection("currentScreen.Update()");
            currentScreen.Update();
            Profiler.EndSection();
        }

        if (uiUpdateEnabled) {
            Profiler.StartSection("uiRoot.Update()");
            // The any-interaction state is cleared just before the UI tree updates, so it holds
            // only what this frame's UI update records.
            UIHandler_AnyInteraction.ResetState();
            uiRoot.Update();
            Profiler.EndSection();
        }

        if (lateUpdateEnabled && currentScreen != null) {
            Profiler.StartSection("currentScreen.LateUpdate()");
            currentScreen.LateUpdate();
            Profiler.EndSection();
        }

        ServerTime.Update();

        serverConnection.Update();

        Profiler.EndSection();

        GameInAppPurchaseManager.Update();

        AudioManager.Update(Map.GetCameraWorldPos(), Map.zoomPercentage);
        Map.KeepMapWithinView();

        BuildVersionChecker.Update();

        FPSCounter.Update();

        // inGame is true only while the connection reports a warning;
        // UIGroupState.showConnectionWarningIndicator can also trigger the indicator. The
        // FindControl check adds connection_indicator only when it is not already in the safe
        // area, so it is not added again on later frames.
        bool inGame = (serverConnection != null && serverConnection.showConnectionWarning);

        if (inGame && uiSafeArea != null || UIGroupState.showConnectionWarningIndicator) {
            if (uiSafeArea.FindControl<UIControl_Container>("connection_indicator") == null) {
                uiSafeArea.Add(UISystem.CreateControl("connection_indicator"));
            }
        }

        UISystem.Update();
    }

    /// <summary>
    /// Follows the pause path: it deactivates the screen, sends user_offline with a forced flush,
    /// then finalises the connection and reschedules notifications. Here only the existence of the
    /// connection is checked, not whether a session is established.
    /// </summary>
    void OnApplicationQuit()
    {
        if (currentScreen != null) {
            currentScreen.OnDeactivate();
        }
        if (serverConnection != null) {
            DEServerRequest outgoingMessage = new DEServerRequest();
            outgoingMessage.SetString("action", "user_offline");
            Game.serverConnection.Enqueue(outgoingMessage);
            Game.serverConnection.ForceFlushConnection();

            Game.serverConnection.Finalise();
            DELocalNotificationScheduler.RescheduleNotifications(lastKnownHomeTown);
        }
        GameInAppPurchaseManager.Shutdown();
        // Clears the audio hook installed in Start.
        SpriteAnimPlayer.playAudioClipFunc = null;
        Analytics.Shutdown();
    }

    
    /// <summary>
    /// Each debug overlay has its own PersistentData or PlayerPrefs key. The camera overlay also
    /// requires Map.mapRoot, and its 2x2 button marks the screen centre.
    /// </summary>
    private void OnGUI()
    {
        Profiler.StartSection("OnGUI");
        if (currentScreen != null) {
            currentScreen.OnGUI();
        }

        AudioManager.OnGuiDebug();

        if (PersistentData.GetInt("UI.InteractionPriority", 0) == 1) {
            GUI.Label(new Rect(0, 0, 100, 100), "Int Prrty=" + uiRoot.currentInteractionPriority);
        }

        if (PlayerPrefs.GetInt("DebugRender.DataTransfer") == 1)
        {
            GUI.Label(new Rect(Screen.width - 100, Screen.height - 200, 100, 100), "recv=" + serverConnection.GetClientSession().bytesReceived + "\n" + "sent=" + serverConnection.GetClientSession().bytesSent);
        }

        if (PlayerPrefs.GetInt("DebugRender.CameraInfo") == 1 && Map.mapRoot != null) {
            float zoom = Map.zoom;
            GUI.Label(new Rect(Screen.width - 200, Screen.height - 200, 200, 100), "focus=" + Map.GetCameraWorldPos() + "\n" + "zoom=" + zoom + "\n" + "zoomToTiles=" + Map.zoomToTiles);

            GUI.Button(new Rect(Screen.width / 2 - 1, Screen.height / 2 - 1, 2, 2), "");
        }

        if (PersistentData.GetInt("Priralin.FPSCounter", 0) == 1) {
            FPSCounter.DrawFPS();
        }

        Profiler.EndSection();
    }

    /// <summary>
    /// Scans the registry and returns the first screen assignable to T, or null if none matches.
    /// When T is a base type, more than one screen could match, and the dictionary's enumeration
    /// order decides which one is returned.
    /// </summary>
    public static T GetScreen<T>() where T : GameScreen
    {
        foreach (var kvp in gameScreens) {
            var t = kvp.Value as T;
            if (t != null) {
                return t;
            }
        }

        return null;
    }

    /// <summary>
    /// Reads lastKnownHomeTown, which must first be set through SetLastKnownHomeTown; a negative
    /// groupId means the user is in no group.
    /// </summary>
    public static bool UserBelongsToAGroup()
    {
        return Game.lastKnownHomeTown.groupId >= 0;
    }

    /// <summary>
    /// On Android this uses SystemInfo.deviceUniqueIdentifier; elsewhere it calls GetIDFA, which
    /// off Android also returns deviceUniqueIdentifier. A non-empty device model appends "_" and
    /// its DEJenkinsHash in lowercase hex, so an id "abc" becomes "abc_" followed by hex digits.
    /// </summary>
    public static string GetDeviceIdentifier()
    {
        String deviceId;
        if (Application.platform == RuntimePlatform.Android) {
            deviceId = SystemInfo.deviceUniqueIdentifier;
        } else {
            deviceId = GetIDFA();
        }

        if (SystemInfo.deviceModel != null && SystemInfo.deviceModel.Length > 0) {
            deviceId += "_" + DEJenkinsHash.ComputeHash(SystemInfo.deviceModel).ToString("x");
        }

        return deviceId;
    }

    /// <summary>
    /// Only Android builds without isAmazonStoreVersion query the advertising ID through JNI,
    /// passing UnityPlayer.currentActivity to AdvertisingIdClient.getAdvertisingIdInfo. The
    /// fallback is SystemInfo.deviceUniqueIdentifier when ad tracking is limited, the id is too
    /// short, or any exception is thrown.
    /// </summary>
    public static string GetIDFA()
    {
        if (!Game.isAmazonStoreVersion && Application.platform == RuntimePlatform.Android)
        {
            try
            {
                String advertisingId = String.Empty;
                bool isLimitAdTrackingEnabled = false;

                AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");

                if (activity != null)
                {
                    AndroidJavaClass advertisingClass = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");

                    if (advertisingClass != null)
                    {
                        AndroidJavaObject adInfo = advertisingClass.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", activity);

                        if (adInfo != null)
                        {
                            isLimitAdTrackingEnabled = adInfo.Call<bool>("isLimitAdTrackingEnabled");
                            if (!isLimitAdTrackingEnabled)
                            {
                                advertisingId = adInfo.Call<String>("getId").ToString();
                            }
                            else
                            {
                                DEDebug.LogError("Advertising ID is blocked on this device!");
                            }
                        }
                    }
                }

                // The length test rejects the empty default left in place when tracking is
                // limited, and any id of five characters or fewer.
                if (advertisingId != null && advertisingId.Length > 5)
                    return advertisingId;
            }

            catch (Exception e)
            {
                DEDebug.LogError("Unable to retrieve advertising ID: " + e.ToString());
            }
        }

        return SystemInfo.deviceUniqueIdentifier;
    }

}
