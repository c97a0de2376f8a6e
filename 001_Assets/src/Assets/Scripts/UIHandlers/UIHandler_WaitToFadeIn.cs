/*
 * Keeps the owner's material fully transparent while a half-second timer counts down 1/60 per
 * Update call, then adds an alpha fade-in handler and returns false.
 */
using UnityEngine;
using Priralin;

public class UIHandler_WaitToFadeIn : UIControlHandler 
{
	float timer = 0.5f;
	
	public override bool Update()
	{
		Color c = (owner as UIControl_DrawCall).uniqueMaterial.color;
		c.a = 0;
		(owner as UIControl_DrawCall).uniqueMaterial.color = c;
		timer -= 1.0f / 60.0f;
		if (timer < 0)
		{
			(owner as UIControl_DrawCall).AddHandler<UIHandler_AlphaFadeIn>();
			return false;
		}
		return true;
	}
}
