/*
 * Pulses the alpha of the owner's drawcall, or of its nearest drawcall parent, continuously
 * between 0 and 1.
 */
using UnityEngine;
using Priralin;

public class UIHandler_FadeInAndOutContinuously : UIControlHandler
{
	UIControl_DrawCall drawCall;
	float timer = 0;
	
	public override bool Update()
	{
		if( drawCall == null )
		{
			if( owner is UIControl_DrawCall )
			{
				drawCall = owner as UIControl_DrawCall;
			}
			else
			{
				drawCall = owner.FindParent< UIControl_DrawCall >();
			}
		}
		
		if( drawCall != null )
		{
			timer += Time.deltaTime;
		
			// Rescales the sine of timer*2 to the range 0..1, so one full fade cycle takes pi
			// seconds, about 3.14.
			SetAlpha( (Mathf.Sin( timer * 2 ) + 1) * 0.5f );
		}
		
		return true;
	}
	
	void SetAlpha( float alpha )
	{
		if( drawCall != null )
		{
			Color newColor = drawCall.uniqueMaterial.color;
			newColor.a = alpha;
			drawCall.uniqueMaterial.color = newColor;
		}
	}
}
