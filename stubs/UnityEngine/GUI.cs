// Stands in for Unity's immediate-mode GUI (GUI, GUIStyle, GUISkin, GUIContent, GUIUtility). Nothing is drawn.
// GUI.Button answers true when the left mouse button is released inside its rect (GUI coordinates: y down
// from the top of the screen, through the inverse of GUI.matrix). CalcSize estimates text size from the font size.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        /// <summary>
        /// The true argument lets types whose parameterless constructor is not public still be
        /// made.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)Activator.CreateInstance(typeof(T), true); }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class GUIContent
    {
        public GUIContent() { text = ""; }
        public GUIContent(string text) { this.text = text ?? ""; }
        public GUIContent(string text, Texture image) { this.text = text ?? ""; this.image = image; }
        public GUIContent(Texture image) { text = ""; this.image = image; }
        public GUIContent(GUIContent src) { text = src.text; image = src.image; tooltip = src.tooltip; }
        public string text { get; set; }
        public Texture image { get; set; }
        public string tooltip { get; set; } = "";
        public static GUIContent none { get { return new GUIContent(""); } }
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            // Does not copy richText, so the copy has the default true; Unity copies every setting
            // of the style.
            name = other.name; fontSize = other.fontSize; alignment = other.alignment; wordWrap = other.wordWrap; fontStyle = other.fontStyle;
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
            hover = new GUIStyleState { background = other.hover.background, textColor = other.hover.textColor };
            active = new GUIStyleState { background = other.active.background, textColor = other.active.textColor };
        }
        public string name { get; set; } = "";
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public float lineHeight { get { return (fontSize > 0 ? fontSize : 13) * 1.2f; } }

        /// <summary>Width: 0.6 × font size per character of the longest line; height: lines × line height.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            // Estimate only: with fontSize 0 the size is taken as 13, so "abc" gives width 3 × 13
            // × 0.6 = 23.4 and height 1 × 15.6. Unity measures with the font's glyphs instead.
            string[] lines = (content != null && content.text != null ? content.text : "").Split('\n');
            int longest = 0;
            foreach (string l in lines) longest = Math.Max(longest, l.Length);
            float size = fontSize > 0 ? fontSize : 13;
            return new Vector2(longest * size * 0.6f, lines.Length * lineHeight);
        }
        /// <summary>
        /// Ignores width and wordWrap, so text never wraps into more lines here; Unity's CalcHeight
        /// wraps to the given width.
        /// </summary>
        public float CalcHeight(GUIContent content, float width) { return CalcSize(content).y; }
        public static GUIStyle none { get { return new GUIStyle(); } }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
        public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
        public GUIStyle button { get; set; } = new GUIStyle { name = "button" };
        public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };
        public GUIStyle window { get; set; } = new GUIStyle { name = "window" };
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static int depth { get; set; }
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }

        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, GUIContent content) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, GUIContent content) { }
        public static void Box(Rect position, GUIContent content, GUIStyle style) { }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static bool Button(Rect position, string text) { return Clicked(position); }
        public static bool Button(Rect position, GUIContent content) { return Clicked(position); }
        public static bool Button(Rect position, string text, GUIStyle style) { return Clicked(position); }

        static bool Clicked(Rect position)
        {
            // Only the release position is checked; in Unity a button answers true only when the
            // press also began on that same button.
            if (!enabled || !Input.GetMouseButtonUp(0)) return false;
            Vector3 m = Input.mousePosition;
            Vector3 p = matrix.inverse.MultiplyPoint3x4(new Vector3(m.x, Screen.height - m.y, 0));
            return position.Contains(new Vector2(p.x, p.y));
        }
    }

    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public static class GUIUtility
    {
        /// <summary>The clipboard (kept in memory).</summary>
        public static string systemCopyBuffer { get; set; } = "";
        public static int hotControl { get; set; }
        public static int keyboardControl { get; set; }
    }
}
