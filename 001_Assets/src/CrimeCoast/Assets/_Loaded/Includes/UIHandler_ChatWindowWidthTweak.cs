/*
 * Applies the same portrait toggle to maxWidth with "93%ss", writing only on a mismatch and
 * without calling Realign after the change.
 */
using UnityEngine;
using Priralin;

public class UIHandler_ChatWindowWidthTweak : UIControlHandler
{
	public override bool Update()
	{
		bool usePortrait = UIGroup_ChatWindow.usePortraitMode;
		
		if( !usePortrait && owner.info.maxWidth != null )
		{
			owner.MakeInfoUnique().maxWidth = null;
		}
		else if( usePortrait && owner.info.maxWidth == null )
		{
			owner.MakeInfoUnique().maxWidth = "93%ss";
		}
		
		return base.Update();
	}
}
