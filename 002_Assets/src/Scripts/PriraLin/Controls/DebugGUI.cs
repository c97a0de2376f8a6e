using UnityEngine;

namespace Priralin
{
	/// <summary>
	/// Debug text drawn with Unity's immediate mode GUI (call from OnGUI).
	/// </summary>
	public static class DebugGUI
	{
		public static void Label(Rect r, string s)
		{
			GUI.Label(r, s);
		}

		public static void Label(Rect r, string s, Color color, Color shadowColor)
		{
			Color old = GUI.color;
			GUI.color = shadowColor;
			GUI.Label(new Rect(r.x + 1, r.y + 1, r.width, r.height), s);
			GUI.color = color;
			GUI.Label(r, s);
			GUI.color = old;
		}

		public static void Box(Rect r, string title)
		{
			GUI.Box(r, title);
		}
	}
}
