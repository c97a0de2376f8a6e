/*
 * On every update, forces the owning draw call onto the UITransparentFG shader and keeps the
 * handler running.
 */
using Priralin;

public class UIHandler_ForceForegroundShader : UIButtonClickHandler
{
    public UIHandler_ForceForegroundShader()
	{
	}
	
    public override bool Update ()
	{
		(owner as UIControl_DrawCall).ForceShader("UITransparentFG");
		return true;
	}
}
