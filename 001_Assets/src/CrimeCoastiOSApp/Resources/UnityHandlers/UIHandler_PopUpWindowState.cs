/*
 * Sets the shared popUpWindowOpen flag on every update and clears it when the handler is removed.
 */
using Priralin;

public class UIHandler_PopUpWindowState : UIControlHandler
{
    public UIHandler_PopUpWindowState()
	{
	}
	
    public override bool  Update()
	{
		UIGroupState.popUpWindowOpen = true;
		return true;
	}
	
	public override void OnRemove ()
	{
		base.OnRemove ();
		
		UIGroupState.popUpWindowOpen = false;
	}
}
