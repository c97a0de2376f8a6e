/*
 * Keeps polling on the home town screen until the warehouse currency gauge can be shown. Every
 * 130th call it retries the gauge check.
 */
using Priralin;

class UIHandler_BadBlueBarDisplayChecker : UIControlHandler
{
    UIControl_Container otherOwner;
    int updateCount = 0;

    public UIHandler_BadBlueBarDisplayChecker(UIControl_Container otherOwner)
    {
        this.otherOwner = otherOwner;
    }

    public override bool Update()
    {
        if (Game.currentScreenId != GameScreenId.Town_Home) return false;

        // The post-increment compares the old count. Calls with old values 0 through 128 pass by,
        // and the call that sees 129 resets the count and retries. False is returned off the
        // Town_Home screen, or once the gauge becomes visible.
        if (updateCount++ > 128)
        {
            updateCount = 0;
            if (UIHandler_HUD_HomeResourceGauges.UpdateBadBlueGaugeStatus(this.otherOwner))
                return false;
        }

        return true;
    }
}
