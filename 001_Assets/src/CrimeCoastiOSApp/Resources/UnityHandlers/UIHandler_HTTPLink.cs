/*
 * Makes the owning button open the URL stored in the control's metadata when clicked. Update
 * registers the click action on its first run and returns false.
 */
using UnityEngine;
using Priralin;

public class UIHandler_HTTPLink : UIControlHandler
{
	private UIControl_Button button;
	
	public UIHandler_HTTPLink()
	{
	}
	
	
	public override void OnAdd ()
	{
	}

	public override bool Update ()
	{
		button = owner as UIControl_Button;
		if (button == null)
		{
			DEDebug.LogError("UIHandler_HTTPLink needs to be attached to a UIControl_Button!");
		}
		else
		{
			button.AddHandler(null, b =>
				{
					Application.OpenURL(owner.info.metadata);
				});
		}
		return false;
	}
}
