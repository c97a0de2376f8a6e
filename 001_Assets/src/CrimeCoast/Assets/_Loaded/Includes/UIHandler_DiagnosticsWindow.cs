/*
 * Shows the in-app purchase manager's status in a diagnostics window and removes it after five
 * taps in the lower-left corner. DisplayDiagsWindow creates the window and adds it to the safe
 * area only if no control with id "diagnosticswindow" already exists.
 */
using UnityEngine;
using Priralin;

public class UIHandler_DiagnosticsWindow : UIControlHandler
{
	int tapCount;
	
	public override bool Update()
	{
		(owner as UIControl_Container).FindControl<UIControl_Label>(true).text = InAppPurchaseManager.Get().GetIAPManagerStatus();

		// Uses the same tap square as the boot screen: 10% of the shorter screen side at the
		// lower-left corner.
		float tapArea = Mathf.Min( Screen.width, Screen.height ) * 0.1f;
		
		if( Input.GetMouseButtonUp( 0 ) )
		{
			if( Input.mousePosition.x < tapArea )
			{
				if( Input.mousePosition.y < tapArea )
				{
					tapCount++;
					if( tapCount >= 5 )
					{
						owner.RemoveFromTree();
					}
				}
			}
		}
		
		return true;
	}
	
	public static void DisplayDiagsWindow()
	{
		if( Game.uiSafeArea.FindControl<UIControl_Container>("diagnosticswindow", true) == null )
		{
			UIControl_DrawCall topRight = UISystem.CreateControl< UIControl_DrawCall >("diagnosticswindow");
		
			if( topRight != null )
			{
				Game.uiSafeArea.Add< UIControl_DrawCall >( topRight, true, -1 );
			}
		}
	}
	
}
