/*
 * Builds a popup around a "rate_us" container, adds it to the UI safe area, and hands the caller's
 * callback to its closer.
 */
using UnityEngine;
using CrimeCoastWindowsPlugins;
using Priralin;

public class PopupWindow_LoveCrimeCoast {
	public static UIControl_Container Display(System.Action onWindowClosed)
	{
		UIControl_Container aHandler = UISystem.CreateControl<UIControl_Container>("rate_us");	
		UIControl_Container retv = PopupWindows.CreatePopUpWindowWithContents(UIText.Get("rate_us_title"),80,80, aHandler, null, false, 30, -1048f, 0, true, true,null, false);
		Game.uiSafeArea.Add(retv,true);
		// Assignment replaces any close delegate already set on the handler instead of adding to
		// it.
		retv.FindHandler <UIHandler_PopUpCloser>().onCloseDelegate = onWindowClosed;
		return retv;
	}


}
