/*
 * Pulses the colour of the owning draw call, or of its nearest draw call ancestor, once per
 * second. RemoveSelf resets the colour to white and stops the updates.
 */
using UnityEngine;
using Priralin;

public class UIHandler_ItemSelectedColorAnim : UIControlHandler
{
 	private float timer;
	private bool removeSelf;
	public UIHandler_ItemSelectedColorAnim()
	{
	}
	
	private UIControl_DrawCall GetDrawCall()
	{
		if (owner is UIControl_DrawCall)
		{
			return owner as UIControl_DrawCall;
		}
		return owner.FindParent<UIControl_DrawCall>();
	}
	
    public override bool  Update()
	{
		if (removeSelf) 
		{
			return false;	
		}
		timer = (timer + Time.deltaTime) % 1f;
		// Triangle wave: timer 0 or 1 gives 0.7, timer 0.25 gives 0.85, and timer 0.5 gives 1.0.
		float colorValue = 0.7f +  (1 - Mathf.Abs(this.timer - 0.5f)/0.5f) * 0.3f;
		GetDrawCall().uniqueMaterial.color = new Color(colorValue, colorValue, colorValue , 1f);
		return true;
	}
	
	public void RemoveSelf()
	{
		GetDrawCall().uniqueMaterial.color = Color.white;
		removeSelf = true;
	}
}
