/*
 * Fills the owner with an inventory button for the key item named in its metadata. The button's
 * label shows the owned count. Clicking opens the item's key-purchase dialog. The dialog's
 * callback finds the matching reward safe on the safe area and starts its animation. Setup runs
 * once, on the first Update.
 */
using System;
using Priralin;

public class UIHandler_SafeKey : UIControlHandler
{
    bool initialised = false;

    void Initialise()
    {
        string itemTypeId = this.owner.info.metadata;

        Func<int> countFunc = null;

        // This choice is made once, at setup. If no home town was known then, the label shows "x1"
        // from then on.
        if (Game.lastKnownHomeTown != null)
        {
            countFunc = () =>
                {
                    return Game.lastKnownHomeTown.inventory.CountItemsOfTypeId(itemTypeId);
                };
        }
        else
        {
            countFunc = () =>
            {
                return 1;
            };
        }

        DEItem item = DEItem.FromItemTypeId(itemTypeId);

        // The label delegate calls countFunc each time it is evaluated, so the count reflects the
        // inventory when the label is shown, not at creation.
        UIControl_Container itemControl = PopupWindow_Inventory.CreateInventoryButton(item, false, () => 
            {
                return "x" + countFunc();
            });
        
        // The button's info is made unique before resizing, then it is sized to fill the owner.
        itemControl.MakeInfoUnique().size = "100%,100%";
        (this.owner as UIControl_Container).Add(itemControl, true);

        itemControl.FindControl<UIControl_Button>(true).AddHandler(null, delegate(UIControl cw)
        {
            PopupWindow_ItemInfo.Display(DEItem.FromItemTypeId(itemTypeId), PopupWindow_ItemInfo.DisplayMode.PurchaseKeyDialog, delegate
            {
                bool success = false;
                // The dialog's callback walks the safe area for the first control that has a
                // RewardSafe handler and the same metadata as this key. Only a started animation
                // counts as success.
                Game.uiSafeArea.Accept(delegate(UIControl cw1, int depth)
                {
                    UIHandler_RewardSafe reward = cw1.GetFirstHandlerOfType<UIHandler_RewardSafe>();
                    if (reward != null && cw1.info.metadata == this.owner.info.metadata)
                    {
                        if (reward.StartAnimationForThisSafe(itemTypeId))
                        {
                            success = true;
                        }
                        // The walk stops at the first match, even if the animation did not start.
                        // A later matching safe is never tried.
                        return VisitResult.Stop;
                    }

                    return VisitResult.Continue;
                });
                return success;
            }, null);
        });
    }

    public override bool Update()
    {
        // The flag is set after Initialise returns, so an exception inside it leads to another
        // attempt on the next Update.
        if(!this.initialised)
        {
            Initialise();
            this.initialised = true;
        }

        return true;
    }
}
