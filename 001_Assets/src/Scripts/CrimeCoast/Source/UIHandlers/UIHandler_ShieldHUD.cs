/*
 * Shows the remaining shield time on the home town HUD, or "none". A click opens the shop at its
 * protection section.
 */
using Priralin;

public class UIHandler_ShieldHUD : UIControlHandler
{
    UIControl_Label shieldText;
    bool doOpenShopWindow = false;

    public override bool Update()
    {
        if (this.shieldText == null)
        {
            this.shieldText = (this.owner as UIControl_Container).FindControl<UIControl_Label>("shield_text", true);
            
            // This check runs only on the first Update, while the label is still unfound. Off the
            // home town screen the control removes itself.
            if (!(Game.currentScreen is GameScreen_Town_Home))
            {
                this.owner.RemoveFromTree();
                return false;
            }
        }

        // Any positive remainder is shown, including part of a minute; 30 seconds is 0.5 minutes.
        if (Game.lastKnownHomeTown.shieldTimeLeft.TotalMinutes > 0.0)
        {
            shieldText.text = RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(Game.lastKnownHomeTown.shieldTimeLeft, true);
        }
        else
        {
            shieldText.text = UIText.Get("none");
        }

        // OnClick only records the request, and the next Update opens the shop. The protection
        // flag is set before Display.
        if (doOpenShopWindow)
        {
            UIGroupState.shopWindowGoToProtection = true;
            PopupWindow_Shop.Display(false);
            doOpenShopWindow = false;
        }

        return true;
    }

    /// <summary>
    /// Deferred to Update, see the flag handling there.
    /// </summary>
    public override void OnClick()
    {
        doOpenShopWindow = true;
    }
}
