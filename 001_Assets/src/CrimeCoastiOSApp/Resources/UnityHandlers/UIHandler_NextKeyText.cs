/*
 * Shows on the owning label the wait until the next key becomes available. It shows zeroes when
 * the home town already holds an iron or silver key. With no key and no positive wait, the text is
 * left unchanged.
 */
using System;
using Priralin;

public class UIHandler_NextKeyText : UIButtonClickHandler
{	
    public UIHandler_NextKeyText()
	{
	}
	
    public override bool Update()
     {
       base.Update();
       if ((Game.lastKnownHomeTown.inventory.CountItemsOfType<DEItem_Key_Iron>() > 0) || (Game.lastKnownHomeTown.inventory.CountItemsOfType<DEItem_Key_Silver>() > 0))
       {
       	(owner as UIControl_Label).text = "00:00:00";
       }
       else
       {
       	var next = DEItem_Key.NextAvailableKeyTime(Game.lastKnownHomeTown);
       	if (next > TimeSpan.Zero)
       	{
			(owner as UIControl_Label).text = UIText.ToStandardTimeString(next);
       	}
	  }
		return true;
	}
}
