/*
 * Hides the game world while any control carrying this handler keeps updating. Each Update sets a
 * shared static flag. A hook, added once to the safe-area UI, consumes that flag: it disables game
 * rendering and clears the flag, or it re-enables rendering when nothing set the flag since the
 * hook last ran.
 */
using UnityEngine;
using Priralin;

/// <summary>Add this handler to your ui control to cause the game to stop rendering the game behind the ui</summary>
public class UIHandler_GameRenderDisabler : UIHandler_AlphaFadeIn
{
    public UIHandler_GameRenderDisabler()
	{
	}
	
	private static bool hasLiveRenderDisablers = false;
	private static bool addedHook;
	
	private static GameObject gameRoot;
	private static GameObject uiRoot;
	
    public override bool Update ()
	{
		if (!addedHook)
		{
			Game.uiSafeArea.AddHandler(cw => 
				{
					if (hasLiveRenderDisablers)
					{
						EnableGameRendering(false);
						hasLiveRenderDisablers = false;
					}
					else
					{
						EnableGameRendering(true);
					}	
					return true;
				});
			addedHook = true;
		}
		hasLiveRenderDisablers = true;
		return true;
	}
	
	public static void EnableGameRendering(bool b)
	{
		if (gameRoot == null)
		{
			gameRoot = GameObject.Find("/Game");	
		}
		gameRoot.SetActive(b);
		
		if (uiRoot == null)
		{
			uiRoot = GameObject.Find("/UI");
		}
		var camera = uiRoot.GetComponent<Camera>();
		// With the game hidden, the UI camera clears to a solid colour instead of only clearing
		// depth.
		camera.clearFlags =  (b ? CameraClearFlags.Depth : CameraClearFlags.SolidColor);
	}
}
