/*
 * Shows the current screen resolution in a corner label for about five seconds after it changes,
 * counting down by frame time on each GUI pass. The debug menu option stores an on/off flag. When
 * switched on, it resets the remembered size so the next pass shows the label.
 */
using UnityEngine;

namespace Priralin
{
	public class ScreenResWatcher
	{
		private static int[] screenDimensions = new int[2];
		private static bool firstUpdate = false;
		private static float timeToShow = 0;
	
		public static void GuiUpdate() 
		{
			if (!firstUpdate) 
			{
				if (screenDimensions [0] != Screen.width || screenDimensions [1] != Screen.height) 
				{
					UpdateScreenDimensions();

					timeToShow = 5.0f;
				}
			} 
			else 
			{
				UpdateScreenDimensions();
			}			
			
			if (timeToShow > 0) 
			{
				int width = 150;
				DebugGUI.Label(new Rect(Screen.width - width, 0, 300, 20), "Resolution " + Screen.width + "x" + Screen.height);
				timeToShow = timeToShow - Time.deltaTime;
			}
		}
		
		private static void UpdateScreenDimensions() 
		{
			screenDimensions [0] = Screen.width;
			screenDimensions [1] = Screen.height;
			firstUpdate = false;
		}

		public static void DebugMenuOption(out string buttonText, bool pressed, ref string text) 
		{
			int enabled = PersistentData.GetInt("Priralin.ScreenResWatcher", 0);
			if (pressed) 
			{
				enabled = enabled == 0 ? 1 : 0;
				PersistentData.SetInt("Priralin.ScreenResWatcher", enabled);

				if (enabled == 1) 
				{
					//init members on first enable
					firstUpdate = false;
					timeToShow = 0;
					// -1 never matches a real width or height, so the next GuiUpdate takes the
					// change branch.
					screenDimensions[0] = screenDimensions[1] = -1;
				}
			}

			if (enabled == 1) {
				buttonText = "Screen Res ON";
			} else {
				buttonText = "Screen Res OFF";
			}
		}
	}
}
