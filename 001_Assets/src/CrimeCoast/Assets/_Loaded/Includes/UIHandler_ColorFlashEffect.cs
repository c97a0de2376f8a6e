/*
 * Fades a drawcall's shared material color from flashColor back to white over timer seconds, then
 * ends. The first update stores the starting timer, so progress runs from 0 to 1.
 */
using UnityEngine;
using Priralin;

public class UIHandler_ColorFlashEffect : UIControlHandler
{
	public Color flashColor = Color.blue;	
	public float timer = 0.5f;
	
	UIControl_DrawCall drawCall;
	float startTime = 0;

	public override bool Update()
	{
		if( drawCall == null )
		{
			drawCall = owner as UIControl_DrawCall;
			if( drawCall == null )
			{
				DEDebug.LogError(  "Not attached to a drawcall" );
				return false;
			}
		
			startTime = timer;
		}
		
		timer -= Time.deltaTime;

		if( drawCall != null )
		{
			if( timer > 0 )
			{
				// With timer 0.5, after 0.25 seconds p is 0.5, halfway between flashColor and
				// white.
				SetEffectPercentage( 1-timer/startTime );
				return true;
			}

			// Finishes exactly on white, since the last frame can step the timer past zero.
			SetEffectPercentage( 1 );
			return false;		
		}
		return true;
	}
	
	void SetEffectPercentage( float p )
	{
		if( drawCall != null )
		{
			Color blended = flashColor + (Color.white - flashColor)*p;
			drawCall.sharedMaterial.color = new Color( blended.r, blended.g, blended.b, blended.a );
		}
	}
}
