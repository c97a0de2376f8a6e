// Stands in for Unity's Input: the state is fed in by the start (stubs/Player) through the public Set* methods
// and taken up at the start of each PlayerLoop.Frame. "Down"/"Up" queries are true in the first frame where a
// button or key is seen pressed/released; touches get their phase (Began, Moved, Stationary, Ended) from how
// the fed touch changed since the previous frame; the scroll axis and inputString last one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        // fed state (set between frames)
        static Vector3 fedMouse;
        static readonly bool[] fedButtons = new bool[7];
        static readonly HashSet<KeyCode> fedKeys = new HashSet<KeyCode>();
        static readonly Dictionary<int, Vector2> fedTouches = new Dictionary<int, Vector2>();
        static readonly Dictionary<string, float> fedAxes = new Dictionary<string, float>();
        static string fedString = "";

        // frame state
        static Vector3 mouse;
        static readonly bool[] buttons = new bool[7], buttonsPrev = new bool[7];
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysPrev = new HashSet<KeyCode>();
        static Dictionary<int, Vector2> touchesPrev = new Dictionary<int, Vector2>();
        static Touch[] frameTouches = new Touch[0];
        static Dictionary<string, float> axes = new Dictionary<string, float>();
        static string frameString = "";

        // ---- fed by the start ----
        public static void SetMousePosition(float x, float y) { fedMouse = new Vector3(x, y, 0); }
        public static void SetMouseButton(int button, bool pressed) { fedButtons[button] = pressed; }
        public static void SetKey(KeyCode key, bool pressed) { if (pressed) fedKeys.Add(key); else fedKeys.Remove(key); }
        /// <summary>Puts a finger down at (x, y) screen pixels or moves it there.</summary>
        public static void SetTouch(int fingerId, float x, float y) { fedTouches[fingerId] = new Vector2(x, y); }
        /// <summary>Lifts a finger: it shows once more with phase Ended, then is gone.</summary>
        public static void ReleaseTouch(int fingerId) { fedTouches.Remove(fingerId); }
        /// <summary>An axis value for the next frame only (e.g. "Mouse ScrollWheel").</summary>
        public static void SetAxis(string axisName, float value) { fedAxes[axisName] = value; }
        /// <summary>Characters typed, seen in inputString during the next frame.</summary>
        public static void AddInputString(string text) { fedString += text; }

        internal static void BeginFrame()
        {
            for (int i = 0; i < buttons.Length; i++) buttonsPrev[i] = buttons[i];
            keysPrev.Clear();
            keysPrev.UnionWith(keys);
            mouse = fedMouse;
            for (int i = 0; i < buttons.Length; i++) buttons[i] = fedButtons[i];
            keys.Clear();
            keys.UnionWith(fedKeys);
            List<Touch> list = new List<Touch>();
            foreach (KeyValuePair<int, Vector2> t in fedTouches)
            {
                Vector2 prev;
                bool had = touchesPrev.TryGetValue(t.Key, out prev);
                Vector2 delta = had ? t.Value - prev : Vector2.zero;
                list.Add(new Touch
                {
                    fingerId = t.Key, position = t.Value, rawPosition = t.Value, deltaPosition = delta, deltaTime = Time.deltaTime, tapCount = 1,
                    phase = !had ? TouchPhase.Began : delta.sqrMagnitude > 0 ? TouchPhase.Moved : TouchPhase.Stationary
                });
            }
            foreach (KeyValuePair<int, Vector2> t in touchesPrev)
                if (!fedTouches.ContainsKey(t.Key))
                    list.Add(new Touch { fingerId = t.Key, position = t.Value, rawPosition = t.Value, deltaTime = Time.deltaTime, tapCount = 1, phase = TouchPhase.Ended });
            frameTouches = list.ToArray();
            touchesPrev = new Dictionary<int, Vector2>(fedTouches);
            axes = new Dictionary<string, float>(fedAxes);
            fedAxes.Clear();
            frameString = fedString;
            fedString = "";
        }

        // ---- read by the game ----
        public static Vector3 mousePosition { get { return mouse; } }
        public static bool GetMouseButton(int button) { return buttons[button]; }
        public static bool GetMouseButtonDown(int button) { return buttons[button] && !buttonsPrev[button]; }
        public static bool GetMouseButtonUp(int button) { return !buttons[button] && buttonsPrev[button]; }
        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key) && !keysPrev.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !keys.Contains(key) && keysPrev.Contains(key); }
        public static bool anyKey
        {
            get
            {
                if (keys.Count > 0) return true;
                foreach (bool b in buttons) if (b) return true;
                return false;
            }
        }
        public static bool anyKeyDown { get { foreach (KeyCode k in keys) if (!keysPrev.Contains(k)) return true; return false; } }
        public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
        public static string inputString { get { return frameString; } }
        public static int touchCount { get { return frameTouches.Length; } }
        public static Touch[] touches { get { return (Touch[])frameTouches.Clone(); } }
        public static Touch GetTouch(int index) { return frameTouches[index]; }
        public static bool touchSupported { get { return true; } }
        public static bool multiTouchEnabled { get; set; } = true;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }
}
