/*
 * Animates the scale of the drawcall that contains a button. The drawcall shrinks toward
 * smallScale while the button is pressed and eases back to 1 otherwise. After a click it grows to
 * largeScale and then settles. Init looks up the button and drawcall on the first Update.
 */
using UnityEngine;
using Priralin;

public class UIHandler_ButtonScaler : UIControlHandler
{
	UIControl_Button button;
	UIControl_DrawCall drawCall;
		
	public float smallScale = 0.95f;
	public float largeScale = 1.05f;
	public float speed = 2.5f;

	bool playClickedAnim = false;
		
	void Init()
	{
		button = owner as UIControl_Button;
		if( button == null )
		{
			DEDebug.LogError("Couldn't find button!");
			return;
		}
		
		drawCall = button.FindParent<UIControl_DrawCall>();
		if( drawCall == null )
		{
			DEDebug.LogError("Couldn't find drawcall!");
		}
	}
	
	public override bool Update()
	{
		// While the owner is not a button, Init runs again every frame and logs each time.
		if( button == null )
		{
			Init();
		}
		
		if( drawCall != null )
		{
			if( button.Clicked() )
			{
				playClickedAnim = true;
			}
		
			// Only the x component is read, but all three axes are written with the same value, so
			// the scale stays uniform.
			float scale = drawCall.GetGameObject().transform.localScale.x;
			float step = Time.deltaTime * speed;

			if( !playClickedAnim )
			{
				if( button.IsPressed() )
				{
					if( scale > smallScale )
					{
						scale = Mathf.Max( smallScale, scale - step );
					}
				}
				else if( scale < 1 )
				{
					scale = Mathf.Min( 1, scale + step );
				}
				else if( scale > 1 )
				{
					scale = Mathf.Max( 1, scale - step );
				}
			}
			else
			{
				// The click pop grows at twice the normal rate. At largeScale the flag clears, and
				// the scale > 1 branch brings it back down to 1. With speed 2.5 at 60 fps the step
				// is about 0.083, so 0.95 reaches 1.05 in two frames.
				scale += step * 2;
				if( scale >= largeScale )
				{
					scale = largeScale;
					playClickedAnim = false;
				}
			}

			drawCall.GetGameObject().transform.localScale = new Vector3( scale, scale, scale );
		}
		return true;
	}
	
}
