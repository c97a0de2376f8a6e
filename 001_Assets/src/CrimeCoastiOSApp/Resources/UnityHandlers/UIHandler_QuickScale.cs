/*
 * Briefly enlarges the owning draw call, or its nearest draw call ancestor, over 0.25 s. It then
 * restores scale one and returns false. Reset sets the timer back to zero.
 */
using UnityEngine;
using Priralin;

public class UIHandler_QuickScale : UIControlHandler
{
	private UIControl_DrawCall drawCall = null;
 	private float timer;
 	private const float totalTime = 0.25f;
 	
    public UIHandler_QuickScale()
	{
	}
	
	public void Reset()
	{
		this.timer = 0f;
	}
	
    public override bool  Update()
	{
		if (drawCall == null)
		{
			if (owner is UIControl_DrawCall)
			{
				drawCall = owner as UIControl_DrawCall;
			}
			else
			{
				drawCall = owner.FindParent<UIControl_DrawCall>();
			}
		}
		
		if (drawCall != null)
		{
			this.timer += Time.deltaTime;

			if (this.timer < totalTime) {
				// Peaks at 1.2 at 0.125 s; at 0.0625 s the scale is 1 + 0.5·0.2 = 1.1.
				float scale = 1f + (1 - Mathf.Abs(this.timer - (totalTime / 2f)) / (totalTime / 2f)) * 0.2f;
				drawCall.GetGameObject().transform.localScale = new Vector3(scale, scale, scale);
				return true;
			} else {
				drawCall.GetGameObject().transform.localScale = Vector3.one;
				return false;
			}
		}
		
		return true;
	}
}
