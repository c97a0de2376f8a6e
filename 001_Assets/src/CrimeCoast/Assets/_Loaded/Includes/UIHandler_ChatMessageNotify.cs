/*
 * Pulses a drawcall's alpha from 0 up to 1 and back to 0 over totalTime along an inverted
 * parabola, then removes the control from the tree.
 */
using UnityEngine;
using Priralin;

public class UIHandler_ChatMessageNotify : UIControlHandler
{
	protected float timer = 0;

	public float totalTime = 0.5f;
	
	public override bool Update()
	{
		timer += Time.deltaTime;
	
		float r = timer / totalTime;
		
		// Maps the 0..1 progress to -1..1 and then to 1 - r squared; at progress 0.25, r becomes
		// -0.5 and alpha is 0.75.
		r = -1 + 2 * r;
		r = 1 - (r*r);
		
		SetAlpha( owner as UIControl_DrawCall,r );

		if( timer > totalTime )
		{
			owner.RemoveFromTree();
			owner = null;
			return false;
		}
		
		return true;
	}
	
	void SetAlpha( UIControl_DrawCall drawCall, float alpha )
	{
		if( drawCall.uniqueMaterial != null )
		{
			Color newColor = drawCall.uniqueMaterial.color;
			newColor.a = alpha;
			drawCall.uniqueMaterial.color = newColor;
		}
	}

}
