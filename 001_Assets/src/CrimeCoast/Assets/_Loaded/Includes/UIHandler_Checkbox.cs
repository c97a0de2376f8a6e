/*
 * Keeps a checkbox's two sprites in step with isChecked, which each click flips. The sprites are
 * looked up on the first Update by the ids "checkbox_enabled" and "checkbox_disabled".
 */
using UnityEngine;
using Priralin;

public class UIHandler_Checkbox : UIControlHandler
{
	public bool isChecked;
	
	UIControl_Sprite enabledSprite;
	UIControl_Sprite disabledSprite;

	public override void OnClick()
	{
		isChecked = !isChecked;
	}
	
	public override bool Update()
	{
		if( enabledSprite == null )
		{
			enabledSprite = (owner as UIControl_Container).FindControl<UIControl_Sprite>("checkbox_enabled", true);
			disabledSprite = (owner as UIControl_Container).FindControl<UIControl_Sprite>("checkbox_disabled", true);
		}
		
		// Comparing against the enabled sprite's current visibility means the swap and realign
		// happen only on a change, not every frame.
		if( isChecked && !enabledSprite.visible )
		{
			enabledSprite.visible = true;
			disabledSprite.visible = false;
			owner.Realign();
		}
		else if( !isChecked && enabledSprite.visible )
		{
			enabledSprite.visible = false;
			disabledSprite.visible = true;
			owner.Realign();
		}
	
		return true;
	}
	
}
