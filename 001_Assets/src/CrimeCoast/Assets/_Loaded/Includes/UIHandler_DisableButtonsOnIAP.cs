/*
 * Disables every button under the owner container while a purchase is in progress and re-enables
 * them once it ends. isDisabled makes each switch happen once per transition rather than every
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class UIHandler_DisableButtonsOnIAP : UIControlHandler
{
	bool isDisabled;
	
	public override bool Update()
	{		
		if( GameInAppPurchaseManager.IsBusy() && !isDisabled )
		{
			SetEnabled( false );
			isDisabled = true;
		}
		
		if (!GameInAppPurchaseManager.IsBusy() && isDisabled)
		{
			SetEnabled (true);
			isDisabled = false;
		}

		return true;
    }
		
	private bool SetEnabled( bool enabled )
	{
		// When the owner is not a container, this only logs an error, yet Update still flips
		// isDisabled.
		if( owner is UIControl_Container )
		{
			List<UIControl_Button> allControls = (owner as UIControl_Container).FindControls< UIControl_Button >(null, true );
			if( allControls != null && allControls.Count > 0 )
			{
				for( int i = 0 ; i < allControls.Count ; i++ )
				{
					allControls[i].enabled = enabled;
				}
				return true;
			}
		}
		else
		{
			DEDebug.LogError ("owner is not a container");
		}
		return false;
	}
}
