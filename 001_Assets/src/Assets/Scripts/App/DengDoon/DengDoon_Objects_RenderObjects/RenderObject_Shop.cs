/*
 * Builds a shop's render object from several children: a cash extraction effect, a collect bubble
 * on the home town screen only, and a stored-cash readout when the ShowStoredCurrency player
 * preference is 1.
 */
using UnityEngine;
using Priralin;

public class RenderObject_Shop : RenderObject_Structure
{
	public RenderObject_Shop(DEObject_Extractor obj) : base(obj)
	{
		// The effect is given the storage getter itself, so it can read the current amount
		// whenever it needs it.
		AddChild(new RenderObject_ExtractCurrencyEffect(obj, DECurrencyType.Cash, 
		                                                (deObject as DEObject_Extractor).GetCurrentStorage));
		        
		if(Game.currentScreen as GameScreen_Town_Home != null)
		{
			AddChild(new RenderObject_ExtractorCollectBubble(obj, DECurrencyType.Cash));
		}

		if (PlayerPrefs.GetInt("ShowStoredCurrency", 0) == 1)
		{
			AddChild(new RenderObject_DebugCurrencyAmount(obj, DECurrencyType.Cash));
		}
	}
}
