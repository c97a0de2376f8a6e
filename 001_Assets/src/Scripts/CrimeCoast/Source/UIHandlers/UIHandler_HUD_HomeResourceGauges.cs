/*
 * Sets up the home screen's two resource meters. Meter A's button always offers to top up Cash.
 * Meter B, the BadBlue gauge, is shown only when the game state holds a warehouse. If the
 * warehouse is absent when the HUD is added, a BadBlueBarDisplayChecker is placed on the safe area
 * to retry later. The top-up offer asks for confirmation and then charges gold through the
 * currency offer flow.
 */
using Priralin;

public class UIHandler_HUD_HomeResourceGauges : UIHandler_HUD
{
    public override void OnAdd()
    {
        UIControl_Container cont = (this.owner as UIControl_Container);
        // meterA must contain a button. The click delegate opens the Cash top-up offer.
        UIControl_Button buttonA = cont.FindControl<UIControl_Container>("meterA", true).FindControl<UIControl_Button>(true);

        buttonA.AddHandler(null, delegate (UIControl b)
        {
            UIHandler_HUD_HomeResourceGauges.OfferToTopUpCurrencyReserves(DECurrencyType.Cash);
        });

        // Any earlier checker is removed before a new one is added, so only one poller of this
        // type remains on the safe area.
        if (UIHandler_HUD_HomeResourceGauges.UpdateBadBlueGaugeStatus(this.owner as UIControl_Container) == false)
        {
            Game.uiSafeArea.RemoveHandlersOfType<UIHandler_BadBlueBarDisplayChecker>();
            Game.uiSafeArea.AddHandler(new UIHandler_BadBlueBarDisplayChecker(this.owner as UIControl_Container));
        }
    }

    public static bool UpdateBadBlueGaugeStatus(UIControl_Container owner)
    {
        // With no game state there is nothing to check, so false is returned. The caller then
        // treats the gauge as hidden and keeps polling.
        if (GetGameState() == null) return false;

        DEObject_Warehouse warehouse = GetGameState().RetrieveFirst<DEObject_Warehouse>();
        UIControl_Container meterB = owner.FindControl<UIControl_Container>("meterB", true);


        // Visibility of meterB follows whether a warehouse exists. The button handler is attached
        // only on the call that finds one.
        if (warehouse != null)
        {
            UIControl_Button button = meterB.FindControl<UIControl_Button>(true);
            button.AddHandler(null, delegate (UIControl c)
            {
                UIHandler_HUD_HomeResourceGauges.OfferToTopUpCurrencyReserves(DECurrencyType.BadBlue);
            });
            meterB.visible = true;
        }
        else
        {
            meterB.visible = false;
        }

        // The result is the new visibility. True tells both callers the gauge is now shown.
        return meterB.visible;
    }

    static public void OfferToTopUpCurrencyReserves(DECurrencyType currencyType)
    {
        // A fill fraction of 1.0 asks for the gold cost and the amount needed to fill storage
        // completely.
        GetGameState().ComputeRunesForStorageFill(currencyType, 1.0f, out int goldCost, out int amountMade);
        // The name is wrapped in its currency colour, and the fixed colour code appended after it
        // applies to the text that follows.
        string currencyName = DECurrencyTypeName.GetColor(currencyType) + DECurrencyTypeName.Name(currencyType) + "#FFFFFFFF";

        // A zero amount means the reserves are already full, so the player gets a report instead
        // of an offer.
        if (amountMade > 0)
        {
            PopupWindows.DisplayConfirmPopUp(UIText.Get("confirm"), UIText.Get("top_up_currency_reserves", currencyName, goldCost.ToString()),
                delegate
                {
                    PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown, DECurrencyAmount.Create(DECurrencyType.Gold, goldCost, false), ()=> { PopupWindow_Shop.SendFillStoragesMessage(currencyType, 1.0f); }, "hudTopUpCurrency", null);
                }, 60, 60, "okay_exclamation");
        }
        else
        {
            UserMessages.Report(UIText.Get("reserves_full", currencyName));
        }
    }

    /// <summary>
    /// All of this handler's work happens in OnAdd, so Update does nothing and returns false.
    /// </summary>
    public override bool Update()
    {
        return false;
    }
}
