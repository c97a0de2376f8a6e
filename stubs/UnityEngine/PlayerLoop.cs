// Stands in for Unity's player loop and its application-level classes: PlayerLoop (public, driven by the start
// in stubs/Player), Application, Time, Screen, SystemInfo, Debug and their enums.
//
// The start's API:
//   Application.onLoadLevel = name => { build the scene for `name` };   // called by Application.LoadLevel
//   PlayerLoop.LoadLevel("Boot")  or  Application.LoadLevel("...")       // build a scene through the hook
//   Input.SetMousePosition / SetMouseButton / SetTouch / SetKey / SetAxis / AddInputString   (Input.cs)
//   PlayerLoop.Frame(deltaSeconds)                                       // run one frame
//   PlayerLoop.SendApplicationMessage("OnApplicationPause", true)        // to every active MonoBehaviour
//   PlayerLoop.quitRequested                                             // true once the game called Application.Quit
// One Frame: Time advances; Input takes the fed state; pending Awake/OnEnable/Start; Update; coroutines;
// LateUpdate; cameras render (OnPostRender on their scripts); OnGUI; end-of-frame coroutines; destroys;
// a level asked for by Application.LoadLevel is loaded last.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        static string pendingLevel;
        static bool inFrame;

        /// <summary>True once the game called Application.Quit (OnApplicationQuit has been sent).</summary>
        public static bool quitRequested { get; internal set; }

        /// <summary>Every enabled MonoBehaviour on an active object in the scene, in hierarchy order.</summary>
        public static List<MonoBehaviour> ActiveBehaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in SceneObjects.AllInScene())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_components)
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb.m_destroyed && mb.enabled) list.Add(mb);
                }
            }
            return list;
        }

        /// <summary>The root objects of the scene (for a start's "dump").</summary>
        public static GameObject[] RootObjects() { return SceneObjects.roots.ToArray(); }

        public static void Frame(float deltaSeconds)
        {
            inFrame = true;
            try
            {
                Time.Advance(deltaSeconds);
                Input.BeginFrame();

                foreach (MonoBehaviour mb in ActiveBehaviours()) RunStart(mb);
                // No FixedUpdate is ever sent, unlike Unity's player loop, which calls FixedUpdate
                // at fixedDeltaTime steps before Update.
                foreach (MonoBehaviour mb in ActiveBehaviours()) { RunStart(mb); if (Alive(mb)) SendMessageTo(mb, "Update", null); }
                foreach (MonoBehaviour mb in ActiveBehaviours())
                    foreach (Coroutine c in mb.m_coroutines.ToArray()) c.Step(Coroutine.Phase.Update);
                foreach (MonoBehaviour mb in ActiveBehaviours()) if (Alive(mb)) SendMessageTo(mb, "LateUpdate", null);

                foreach (Camera cam in Camera.allCameras) if (cam.isActiveAndEnabled) cam.Render();
                foreach (MonoBehaviour mb in ActiveBehaviours()) if (Alive(mb)) SendMessageTo(mb, "OnGUI", null);

                foreach (MonoBehaviour mb in ActiveBehaviours())
                {
                    foreach (Coroutine c in mb.m_coroutines.ToArray()) c.Step(Coroutine.Phase.EndOfFrame);
                    mb.m_coroutines.RemoveAll(c => c.done);
                }
                // Pending destroys run after cameras, OnGUI and end-of-frame coroutines, while
                // Unity destroys objects after the Update loop but before rendering.
                RunDestroys(false);
            }
            finally { inFrame = false; }

            if (pendingLevel != null)
            {
                string level = pendingLevel;
                pendingLevel = null;
                LoadLevel(level);
            }
            if (Application.quitAsked && !quitRequested)
            {
                SendApplicationMessage("OnApplicationQuit", null);
                quitRequested = true;
            }
        }

        /// <summary>Destroys every object not marked DontDestroyOnLoad, then calls Application.onLoadLevel.</summary>
        public static void LoadLevel(string name)
        {
            foreach (GameObject root in SceneObjects.roots.ToArray())
                if (!root.m_dontDestroyOnLoad) DestroyNow(root);
            Application.loadedLevelName = name;
            // The counter rises by one per load, starting from -1, so it numbers loads in order
            // rather than giving the scene's build index as Unity does.
            Application.loadedLevel++;
            // No OnLevelWasLoaded message is sent to scripts after the scene is built, unlike
            // Unity.
            if (Application.onLoadLevel != null) Application.onLoadLevel(name);
        }

        internal static void RequestLoadLevel(string name)
        {
            if (inFrame) pendingLevel = name;
            else LoadLevel(name);
        }

        /// <summary>Sends a message (e.g. OnApplicationPause with true) to every active MonoBehaviour.</summary>
        public static void SendApplicationMessage(string name, object arg)
        {
            foreach (MonoBehaviour mb in ActiveBehaviours()) SendMessageTo(mb, name, arg);
        }

        static bool Alive(MonoBehaviour mb) { return !mb.m_destroyed && mb.enabled && mb.gameObject.activeInHierarchy; }

        static void RunStart(MonoBehaviour mb)
        {
            if (mb.m_started || !Alive(mb)) return;
            if (!mb.m_awoken) { mb.m_awoken = true; SendMessageTo(mb, "Awake", null); }
            mb.m_started = true;
            object r = SendMessageTo(mb, "Start", null);
            if (r is System.Collections.IEnumerator) mb.StartCoroutine((System.Collections.IEnumerator)r);
        }

        internal static void OnBecameActive(MonoBehaviour mb)
        {
            if (!mb.enabled && mb.m_awoken) return;
            if (!mb.m_awoken) { mb.m_awoken = true; SendMessageTo(mb, "Awake", null); }
            if (mb.enabled && !mb.m_destroyed) SendMessageTo(mb, "OnEnable", null);
        }

        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        /// <summary>Calls the named message method of a MonoBehaviour (any access; with no parameter, or with one
        /// when an argument is given) if it has one.</summary>
        internal static object SendMessageTo(Component c, string name, object arg)
        {
            if (!(c is MonoBehaviour)) return null;
            Type type = c.GetType();
            string key = type.AssemblyQualifiedName + "|" + name + "|" + (arg != null);
            MethodInfo m;
            if (!methods.TryGetValue(key, out m))
            {
                for (Type t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo[] candidates = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(mi => mi.Name == name && !mi.IsGenericMethodDefinition && mi.GetParameters().Length <= 1).ToArray();
                    m = candidates.FirstOrDefault(mi => mi.GetParameters().Length == (arg != null ? 1 : 0)) ?? candidates.FirstOrDefault();
                }
                methods[key] = m;
            }
            if (m == null) return null;
            try
            {
                return m.Invoke(c, m.GetParameters().Length == 0 ? null : new object[] { arg });
            }
            catch (TargetInvocationException e)
            {
                // Unity logs an exception thrown by a message and carries on with the next script.
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void RunDestroys(bool all)
        {
            var due = pendingDestroys.FindAll(p => all || p.Value <= Time.time);
            pendingDestroys.RemoveAll(p => all || p.Value <= Time.time);
            foreach (var p in due) DestroyNow(p.Key);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                foreach (GameObject g in go.SelfAndDescendants())
                    foreach (Component c in g.m_components.ToArray()) DestroyComponent(c);
                foreach (GameObject g in go.SelfAndDescendants()) g.m_destroyed = true;
                if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
                SceneObjects.roots.Remove(go);
                return;
            }
            Component comp = obj as Component;
            // Destroying a Transform removes its whole GameObject here, unlike Unity, which
            // refuses to destroy a Transform and logs an error.
            if (comp is Transform) { DestroyNow(comp.gameObject); return; }
            if (comp != null) { DestroyComponent(comp); comp.gameObject.m_components.Remove(comp); return; }
            obj.m_destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && mb.m_awoken && c.gameObject.inScene)
            {
                if (mb.enabled && c.gameObject.activeInHierarchy) SendMessageTo(mb, "OnDisable", null);
                SendMessageTo(mb, "OnDestroy", null);
                mb.StopAllCoroutines();
            }
            if (!(c is Transform)) c.m_destroyed = true;
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17,
        MetroPlayerX86 = 18, WSAPlayerX86 = 18, MetroPlayerX64 = 19, WSAPlayerX64 = 19, MetroPlayerARM = 20, WSAPlayerARM = 20,
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Icelandic = 19, Indonesian, Italian, Japanese, Korean, Latvian,
        Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish,
        Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18,
    }

    public sealed class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Progress jumps from 0 to 1 when isDone turns true, rather than rising gradually as in
        /// Unity.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
    }

    public static class Application
    {
        internal static bool quitAsked;

        /// <summary>
        /// Reported platform. WindowsPlayer by default: the game's desktop branches (mouse map navigation,
        /// no Google Play billing, no Android Java calls) are its plainest path. The start may change it.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        /// <summary>Set by the start: builds the scene named by Application.LoadLevel.</summary>
        public static Action<string> onLoadLevel;
        public static string loadedLevelName { get; internal set; } = "";
        public static int loadedLevel { get; internal set; } = -1;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static string version { get; set; } = "1.0";
        public static string bundleIdentifier { get; set; } = "com.crimecoast.game";
        public static string identifier { get { return bundleIdentifier; } }
        public static string unityVersion { get { return "5.6.0f3"; } }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>The data folder: env var UNITY_DATA_DIR, else ./data under the current directory (read on each use).</summary>
        public static string persistentDataPath
        {
            get
            {
                string d = Environment.GetEnvironmentVariable("UNITY_DATA_DIR");
                if (string.IsNullOrEmpty(d)) d = Path.Combine(Directory.GetCurrentDirectory(), "data");
                Directory.CreateDirectory(d);
                return Path.GetFullPath(d);
            }
        }
        public static string temporaryCachePath { get { string p = Path.Combine(persistentDataPath, "Cache"); Directory.CreateDirectory(p); return p; } }
        /// <summary>
        /// In this stub, the application base directory stands in for Unity's data folder (the
        /// player's _Data folder on Windows).
        /// </summary>
        public static string dataPath { get { return AppContext.BaseDirectory; } }
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        public static void LoadLevel(string name) { PlayerLoop.RequestLoadLevel(name); }
        /// <summary>
        /// The index is passed to onLoadLevel as its decimal text, so index 2 builds the scene
        /// named "2", unlike Unity, which loads the scene at that build index.
        /// </summary>
        public static void LoadLevel(int index) { PlayerLoop.RequestLoadLevel(index.ToString()); }
        /// <summary>
        /// The URL is only printed to standard output, unlike Unity, which opens it in the browser.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("[Application.OpenURL] " + url); }
        /// <summary>Asks to quit: at the end of the next frame OnApplicationQuit is sent and PlayerLoop.quitRequested turns true.</summary>
        public static void Quit() { quitAsked = true; }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    /// <summary>Frame time, advanced by PlayerLoop.Frame (not by the wall clock), so runs are repeatable.</summary>
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        /// <summary>
        /// The value never resets on a level load and always equals time, unlike Unity, which
        /// restarts it from zero when a level loads.
        /// </summary>
        public static float timeSinceLevelLoad { get { return time; } }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// This is the raw scaled delta of the current frame, not a value smoothed over recent
        /// frames as in Unity.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }

    /// <summary>The screen, 1280x720 by default; the start may set its size and dpi.</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static float dpi { get; set; } = 160f;
        public static bool fullScreen { get; set; }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        public static Resolution[] resolutions { get { return new[] { currentResolution }; } }
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        static string deviceId, deviceIdFile;
        /// <summary>A random id made once per data folder and kept there (device_id.txt).</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "device_id.txt");
                if (deviceId == null || deviceIdFile != file)
                {
                    deviceIdFile = file;
                    deviceId = File.Exists(file) ? File.ReadAllText(file).Trim() : "";
                    if (deviceId.Length == 0)
                    {
                        deviceId = Guid.NewGuid().ToString("N");
                        File.WriteAllText(file, deviceId);
                    }
                }
                return deviceId;
            }
        }
        public static string deviceModel { get { return "PC"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        /// <summary>In megabytes.</summary>
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        /// <summary>
        /// Both graphics values are fixed here, unlike Unity, which reports the real device.
        /// </summary>
        public static int graphicsMemorySize { get { return 1024; } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    /// <summary>Debug.Log prints to standard output, LogWarning and LogError to standard error.</summary>
    public static class Debug
    {
        public static bool isDebugBuild { get { return true; } }
        public static void Log(object message) { Console.Out.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception e) { Console.Error.WriteLine("Exception: " + e); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) LogError("Assertion failed: " + message); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void Break() { }
    }
}
