/*
 * Floats a currency label upward by a tenth of the screen height per second and sets its text once
 * from stringPrefix and amount. During the first second the inherited fade timer is held at zero.
 * The base three-second fade therefore only runs after that second.
 */
using UnityEngine;
using Priralin;

public class UIHandler_GiveSpecialCurrencyEffect : UIHandler_FadeOutSubtreeAndDie
{
	public int amount = 0;
	public string stringPrefix = "";
	private bool amountSet;
	private float myTime = 0;
	
	public UIHandler_GiveSpecialCurrencyEffect()
	{
		totalTime = 3;
		myTime = 0;
		amountSet = false;
	}
	public override bool Update ()
	{
		UIControl_DrawCall drawCall = owner as UIControl_DrawCall;
		
		if (drawCall != null)
		{
			drawCall.position = new Vector2(drawCall.position.x, drawCall.position.y - Time.deltaTime * Screen.height * 0.1f);
		}
		
		if (!amountSet && (drawCall != null))
		{
			(drawCall as UIControl_Container).SetTextInChildLabels(stringPrefix + ((amount > 0) ? "  +" : "   ") + amount);
			amountSet = true;
		}
		
		myTime += Time.deltaTime;
		if (myTime < 1)
		{
			timer = 0;
		}
		return base.Update();
	}
}
