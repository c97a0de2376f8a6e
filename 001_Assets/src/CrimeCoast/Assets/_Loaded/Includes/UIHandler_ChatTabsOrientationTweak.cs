/*
 * Each frame, sets the owner's maxWidth to "13%ss" in portrait chat mode and clears it otherwise.
 * The null checks mean it writes and realigns only when the mode and the current width disagree.
 */
using UnityEngine;
using Priralin;

public class UIHandler_ChatTabsOrientationTweak : UIControlHandler
{
    public override bool Update()
    {
        bool usePortrait = UIGroup_ChatWindow.usePortraitMode;

        if (!usePortrait && owner.info.maxWidth != null)
        {
            owner.MakeInfoUnique().maxWidth = null;
            owner.Realign();
        }
        else if (usePortrait && owner.info.maxWidth == null)
        {
            owner.MakeInfoUnique().maxWidth = "13%ss";
            owner.Realign();
        }

        return base.Update();
    }
}
