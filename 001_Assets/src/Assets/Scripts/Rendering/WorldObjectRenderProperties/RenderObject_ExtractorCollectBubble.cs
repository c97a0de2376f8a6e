/*
 * Collect bubble for an extractor. It shows while the extractor has hit points, is not upgrading
 * and is more than 5 minutes past its last collection as judged from current storage. A tap sends
 * the collect message.
 */
using UnityEngine;
using Priralin;

public class RenderObject_ExtractorCollectBubble : RenderObject_CollectBubble {

	#region implemented abstract members of CollectBubbleRenderObject

	const float bubbleShowsAt = 0.8f;
	DECurrencyType currencyType = DECurrencyType.BadBlue;

	public RenderObject_ExtractorCollectBubble(DEObject_Extractor obj, DECurrencyType currencyType) : base( obj ) {
		this.currencyType = currencyType;
	}
	
	protected override bool ShouldDisplay() {
		
		DEObject_Extractor e = this.deObject as DEObject_Extractor;
		return (deObject.hitPoints > 0.0f) && !( e.upgrading ) && e.CalcMinutesSinceLastCollectedBasedOnCurrentStorage() > 5f;
	}
	
	protected override void DoCollect() {
		UIGroup_StructureOptionsPanel.SendCollectMessage( this.deObject as DEObject_Extractor );
	}
	
	protected override string GetSpriteId() {
		// BadBlue gets its own icon, and every other currency gets the cash icon.
		return currencyType == DECurrencyType.BadBlue ? "icon_badblue_collect" : "icon_cash_collect";
	}

	#endregion
}
