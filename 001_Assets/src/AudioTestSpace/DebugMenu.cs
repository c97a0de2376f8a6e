using UnityEngine;

namespace AudioTestSpace
{
	// The drawing half of the audio test's debug menu: each row drawn below the last.
	public static partial class DebugMenu
	{
		static void DrawLabel(string text, ref Vector2 position, Vector2 size)
		{
			GUI.Label(new Rect(position.x, position.y, size.x, size.y), text);
			position.y += size.y;
		}

		static bool DrawButton(string text, ref Vector2 position, Vector2 size)
		{
			bool clicked = GUI.Button(new Rect(position.x, position.y, size.x, size.y), text);
			position.y += size.y;
			return clicked;
		}
	}
}
