/*
 * Wires the HUD buttons to their popups and keeps the HUD labels and currency gauges in step with
 * the town's game state. OnAdd attaches click delegates to the named buttons and a click sound to
 * every button. Update refreshes labels every 60 frames and currencies every 30, and refreshes
 * both at once when the screen width changes. Each currency value is handed to a
 * UIHandler_HUDGaugeInterpolator on its gauge, which animates toward it. The static
 * OfferToFreeBuilderAndPerformAction offers gold to finish the cheapest upgrade and can then run a
 * caller's action.
 */
using Priralin;

public class UIHandler_HUD : UIControlHandler
{
    public delegate void SimpleDelegate();

    /// <summary>
    /// Counts Update calls and drives the periodic refreshes.
    /// </summary>
    private int updateCount;

    /// <summary>
    /// Screen width seen on the last Update; a change forces both refreshes.
    /// </summary>
    private int lastWidth;

    /// <summary>
    /// True until the first currency refresh; ForceCurrencyReset sets it again so every gauge
    /// restarts its animation.
    /// </summary>
    private bool UpdateCurrency_firstUpdate = true;

    public UIHandler_HUD()
    {
    }

    public override void OnAdd()
    {
        // If mafiaInfoButton or playerInfoButton is missing, OnAdd returns early and no later
        // handler, including the click sounds, is attached.
        UIControl_Button mafiaInfoButton = (owner as UIControl_Container).FindControl<UIControl_Button>("mafiaInfoButton", true);
        if (mafiaInfoButton == null) {
            return;
        }
        // The club is looked up at click time: without one a build prompt is shown, otherwise the
        // group view opens.
        mafiaInfoButton.AddHandler(null, delegate (UIControl control) {
            DEGameState gameState = GetGameState();
            if (gameState == null) {
                return;
            }
            DEObject_Club currentClub = gameState.RetrieveFirst<DEObject_Club>();
            if (currentClub == null) {
                PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("build_club_message"), null);
            }
            else {
                PopupWindow_GroupView.Display(gameState.groupId);
            }
        });
        UIControl_Button playerInfoButton = (owner as UIControl_Container).FindControl<UIControl_Button>("playerInfoButton", true);
        if (playerInfoButton == null) {
            return;
        }
        playerInfoButton.AddHandler(null, delegate (UIControl control) {
            PopupWindow_PlayerStats.Display(Game.lastKnownHomeTown, true);
        });
        (owner as UIControl_Container).FindControl<UIControl_Button>("honourButton", true).AddHandler(null, delegate (UIControl control) {
            PopupWindow_Leaderboards.Display();
        });
        (owner as UIControl_Container).FindControl<UIControl_Button>("housingButton", true).AddHandler(null, delegate (UIControl control) {
            PopupWindows.DisplayAvailableTroopsWindow();
        });
        (owner as UIControl_Container).FindControl<UIControl_Container>("goldGauge", true).FindControl<UIControl_Button>(true).AddHandler(null, delegate (UIControl control) {
            UIGroupState.shopWindowGoToRunes = true;
            PopupWindow_Shop.Display(false);
        });
        (owner as UIControl_Container).FindControl<UIControl_Button>("protectionButton", true).AddHandler(null, delegate (UIControl control) {
            UIGroupState.shopWindowGoToProtection = true;
            PopupWindow_Shop.Display(false);
        });
        (owner as UIControl_Container).FindControl<UIControl_Button>("buildersButton", true).AddHandler(null, delegate (UIControl control) {
            BuildersButtonPressed();
        });
        // Every button in the subtree gets the click sound, including those wired above, as an
        // extra handler.
        var findControls = (owner as UIControl_Container).FindControls<UIControl_Button>(null, true);
        for (int i = 0; i < findControls.Count; i++) {
            findControls[i].AddHandler(null, delegate (UIControl control) {
                AudioManager.Play("ui_button_click");
            });
        }
    }

    public override bool Update()
    {
        // Example: on Update 0 both refresh, on 30 only currencies, and on 60 both again.
        if ((this.updateCount % 60 == 0) || (this.lastWidth != UnityEngine.Screen.width)) {
            this.UpdateElements();
        }
        if ((this.updateCount % 30 == 0) || (this.lastWidth != UnityEngine.Screen.width)) {
            this.UpdateCurrency();
        }
        this.updateCount++;
        this.lastWidth = UnityEngine.Screen.width;
        return true;
    }

    /// <summary>
    /// Returns null unless the current screen is a town screen with a world; every caller stops on
    /// null.
    /// </summary>
    protected static DEGameState GetGameState()
    {
        GameScreen_Town townScreen = Game.currentScreen as GameScreen_Town;
        if ((townScreen == null) || (townScreen.world == null)) {
            return null;
        }
        return townScreen.world;
    }

    private void UpdateElements()
    {
        UIControl_Container owner = this.owner as UIControl_Container;
        DEGameState gameState = GetGameState();
        if (gameState == null) {
            return;
        }
        UIControl_Label label = owner.FindControl<UIControl_Label>("playerName", true);
        if (label == null) {
            return;
        }
        if (gameState.playerName != null && gameState.playerName.Length > 0) {
            label.text = gameState.playerName;
        }
        else {
            label.text = UIText.Get("you");
        }

        string name = gameState.groupName;
        if (name == null || name.Length <= 0) {
            name = UIText.Get("no_mafia");
        }
        owner.FindControl<UIControl_Label>("mafiaName", true).text = name;

        // Shown as current/maximum, taken from two CalcHousingSpace calls that differ only in the
        // first argument.
        owner.FindControl<UIControl_Label>("housingText", true).text = gameState.CalcHousingSpace(false, true).ToString() + "/" + gameState.CalcHousingSpace(true, true).ToString();

        string partA, partB;
        RenderObject_TimeDisplay.SimplifiedTimeDisplay(gameState.shieldTimeLeft, out partA, out partB);
        owner.FindControl<UIControl_Label>("protectionTimePartA", true).text = partA;
        owner.FindControl<UIControl_Label>("protectionTimePartB", true).text = partB;

        // For example, 2 upgrading buildings and 3 hutches give "2/3".
        int hutches = gameState.CountObjectsOfType<DEObject_Hutch>();
        int upgrading = gameState.CountUpgradingBuildings();
        owner.FindControl<UIControl_Label>("buildersText", true).text = upgrading + "/" + hutches;
    }

    public void ForceCurrencyReset()
    {
        UpdateCurrency_firstUpdate = true;
    }

    private void UpdateCurrency()
    {
        UIControl_Container owner = this.owner as UIControl_Container;
        DEGameState gameState = GetGameState();
        if (gameState == null) {
            return;
        }
        // Cash and BadBlue get a max label and a moving fill. Gold has no max label and
        // updateGauge is false, so only its number animates.
        UpdateCurrencyHud(owner, gameState, DECurrencyType.Cash, "maxCash", "meterA", true, UpdateCurrency_firstUpdate);
        UpdateCurrencyHud(owner, gameState, DECurrencyType.BadBlue, "maxBadBlue", "meterB", true, UpdateCurrency_firstUpdate);
        UpdateCurrencyHud(owner, gameState, DECurrencyType.Gold, null, "goldGauge", false, UpdateCurrency_firstUpdate);
        UpdateCurrency_firstUpdate = false;
    }

    private void UpdateCurrencyHud(UIControl_Container container, DEGameState gameState, DECurrencyType currencyType, string maxControlName, string currentControlName, bool updateGauge, bool firstUpdate)
    {
        if (container == null) {
            DEDebug.LogError("Container is null");
            return;
        }

        int currency, maxCurrency;
        gameState.CalcTotalCurrency(currencyType, out currency, out maxCurrency);

        if (maxControlName != null) {
            UIControl_Label maxLabel = container.FindControl<UIControl_Label>(maxControlName, true);
            if (maxLabel != null) {
                maxLabel.text = UIText.Get("max_value") + " " + UIText.FormatNumber(maxCurrency);
            }
        }
        
        UIControl_Container gauge = container.FindControl<UIControl_Container>(currentControlName, true);
        if (gauge != null) {
            // An interpolator is added to a gauge that lacks one and reused afterwards.
            UIHandler_HUDGaugeInterpolator interpolatorHandler = gauge.FindHandler<UIHandler_HUDGaugeInterpolator>();
            if (interpolatorHandler == null) {
                interpolatorHandler = gauge.AddHandler<UIHandler_HUDGaugeInterpolator>();
            }
            if (firstUpdate) {
                // Starting one below the target makes current differ from target, so the
                // interpolator runs and writes the label even when the amount is unchanged.
                interpolatorHandler.currentValue = currency - 1;
            }
            interpolatorHandler.targetValue = currency;
            
            // Don't track max for runes.
            interpolatorHandler.maxValue = (currencyType == DECurrencyType.Gold ? 2500 : maxCurrency);

            interpolatorHandler.updateGauge = updateGauge;
        }
    }

    /// <summary>
    /// Picks the upgrading structure that is cheapest to finish now; on a tie, the first one found
    /// is kept. If no structure is upgrading, the action runs immediately. If builders are free and
    /// onlyIfNoFreeBuilders is set, the action also runs without an offer. Otherwise the action
    /// runs only after the confirm popup, the currency offer, and a true result from
    /// SendFinishUpgradeMessage.
    /// </summary>
    public static void OfferToFreeBuilderAndPerformAction(SimpleDelegate action, bool onlyIfNoFreeBuilders)
    {
        DEGameState gameState = GetGameState();
        if (gameState == null) {
            return;
        }
        int costToFinishUpgrading = int.MaxValue;
        DEObject_Structure upgradingObject = null;
        for (int i = 0; i < gameState.ObjectCount(); i++) {
            DEObject_Structure structure = gameState.GetObjectByIndex(i) as DEObject_Structure;
            if (structure != null && structure.upgrading) {
                int structureCost = structure.ComputeRunesForFinishingUpgradeNow();
                if (upgradingObject == null || structureCost < costToFinishUpgrading) {
                    upgradingObject = structure;
                    costToFinishUpgrading = structureCost;
                }
            }
        }

        if (upgradingObject != null) {
            string upgradeMessage = "building_co_free";

            int hutches = gameState.CountObjectsOfType<DEObject_Hutch>();
            int upgrading = gameState.CountUpgradingBuildings();
            // Example: 3 hutches and 3 upgrading buildings means all builders are busy, so the
            // "all busy" text is used.
            if (upgrading >= hutches) {
                upgradeMessage = "building_co_all_busy_free";
            } else if (onlyIfNoFreeBuilders) {
                if (action != null) {
                    action();
                }
                return;
            }

            // The gold cost to finish the chosen upgrade is passed as the text's format argument.
            string buildingCOMessage = UIText.Get(upgradeMessage, costToFinishUpgrading.ToString());
            PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), buildingCOMessage, () => {
                PopupWindows.DoActionWithCurrencyOffer(gameState, DECurrencyAmount.Create(DECurrencyType.Gold, costToFinishUpgrading, false), () => {
                    // Performs the action only if the finish upgrade button is clicked. 
                    if (UIButtonClickHandler_FinishUpgradeNow.SendFinishUpgradeMessage(upgradingObject.id) && action != null) {
                        action();
                    }
                }, "offerToFreeBuilder");
            });
        } else if (action != null) {
            action();
        }
    }

    /// <summary>
    /// Below the mansion's hutch limit, this offers to buy one more builder hutch. At the limit, it
    /// offers to free a builder if something is upgrading, and otherwise reports that all builders
    /// are free.
    /// </summary>
    private void BuildersButtonPressed()
    {
        DEGameState gameState = GetGameState();
        if (gameState == null) {
            return;
        }
        
        // If the user has reached maximum builders (hutches), they can choose to finish upgrading a building instead. 
        DEObject_Mansion mansion = gameState.RetrieveFirst<DEObject_Mansion>();
        if (mansion == null) {
            return;
        }
        int hutches = gameState.CountObjectsOfType<DEObject_Hutch>();
        if (hutches < mansion.MaxNumberOfObjects("hutch")) {
            // A temporary hutch at the next level, for example level 3 when 2 exist, is given the
            // world so GetCost can price it.
            DEObject_Hutch hutch = DEObjectFactory.Create<DEObject_Hutch>("hutch");
            hutch.world = gameState;
            hutch.level = hutches + 1;
            DECurrencyAmount cost = DEObject.GetCost(hutch);
            PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("building_co_purchase_more", cost.ToUIString()), () => {
                PopupWindows.DoActionWithCurrencyOffer(gameState, cost, () => {
                    // Pending structure actions are cancelled before the hutch placement starts.
                    Input_StructureMovement.CancelStructureActions();
                    PopupWindow_Shop.BuildStructureButtonClickHandler("hutch");
                }, "builderButtonPurchase");
            });
        } else {
            int upgrading = gameState.CountUpgradingBuildings();
            if (upgrading > 0) {
                OfferToFreeBuilderAndPerformAction(null, false);
            } else {
                UserMessages.ReportId("building_co_all_free");
            }
        }
    }
}
