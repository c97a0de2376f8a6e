/*
 * Asks PopupWindows to close all popup windows, then finishes immediately.
 */
using UnityEngine;

public class IE_CloseAllPopUps : IntroEvent
{

	public override bool Update()
	{
		PopupWindows.CloseAllPopUpWindows();
		return true;
	}

}
