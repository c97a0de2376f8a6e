/*
 * Stretches the owner to fill the UI system's safe area, or the whole screen when there is none.
 * It realigns again only when that area changes.
 */
using UnityEngine;
using Priralin;

/// <summary>Keeps the owner (Game.uiSafeArea) inside the device's safe area.</summary>
public class UIHandler_AdjustToSafeAreaBounds : UIControlHandler
{
	private Rect lastSafeArea;
	private bool adjusted = false;

	public override bool Update()
	{
		Rect safeArea = UISystem.hasSafeArea ? UISystem.safeArea : new Rect(0, 0, Screen.width, Screen.height);
		// Once applied, an unchanged area costs nothing, so calling this every frame is cheap.
		if (adjusted && safeArea == lastSafeArea)
		{
			return true;
		}

		UIControlInfo info = owner.MakeInfoUnique();
		info.align = "top left";
		info.size = safeArea.width + "," + safeArea.height;
		// Treats y as measured from the bottom and turns it into a distance from the top edge. For
		// example, a height of 2436 and a yMax of 2392 give a top offset of 44.
		info.offset = safeArea.x + "," + (Screen.height - safeArea.yMax);
		owner.Realign();

		lastSafeArea = safeArea;
		adjusted = true;
		return true;
	}
}
