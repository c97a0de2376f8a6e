/*
 * Shows a single button during an attack battle that retreats, ends the battle early or returns
 * home. The base Update drives visibility: ShouldBeVisible requires a current attack screen whose
 * battle has not reached its end condition, plus a cached check that hides the button in one
 * single-player case. Show wraps the button in a container on Game.uiSafeArea, and Hide fades it
 * out. The same click logic runs from a button press and from an Escape key release.
 */
using System;
using Priralin;
using UnityEngine;

public class UIGroup_BattleEndButton : UIGroup
{
    UIControl_Container container;

    /// <summary>
    /// Null until shouldHideHomeButton is first read; the computed answer is then kept for the life
    /// of this instance, including across Shutdown.
    /// </summary>
    System.Nullable<bool> _shouldHideHomeButton = null;

    public override void Shutdown()
    {
        if( container != null )
        {
            container.RemoveFromTree();
            container = null;
        }
    }

    public override bool IsVisible()
    {
        return (container != null);
    }

    /// <summary>
    /// True only when the current screen is a single-player attack in world 21 and the home town's
    /// first single-player level has bestDestruction below 0.9999: 0.5 hides the button, 1.0 shows
    /// it. A missing home town, stats or level entry gives false.
    /// </summary>
    bool shouldHideHomeButton
    {
        get
        {
            if (_shouldHideHomeButton.HasValue)
            {
                return _shouldHideHomeButton ?? false;
            }

            // Should we show the end button on a fresh account?
            if (Game.currentScreen is GameScreen_Town_Battle_Attack_SinglePlayer &&
                (Game.currentScreen as GameScreen_Town_Battle_Attack_SinglePlayer).world.id == 21 && 
                Game.lastKnownHomeTown != null && 
                Game.lastKnownHomeTown.gameStats != null && 
                Game.lastKnownHomeTown.gameStats.singlePlayerLevelInfo[0] != null &&
                Game.lastKnownHomeTown.gameStats.singlePlayerLevelInfo[0].bestDestruction < 0.9999f)
            {
                _shouldHideHomeButton = true;
            }
            else
            {
                _shouldHideHomeButton = false;
            }
            return _shouldHideHomeButton ?? false;
        }
    }

    public override bool ShouldBeVisible()
    {
        GameScreen_Town_Battle_Attack battleScreen = GetCurrentScreen<GameScreen_Town_Battle_Attack>();

        return !shouldHideHomeButton && (battleScreen != null && battleScreen.battle.battleEndedConditionReached == false);
    }

    /// <summary>
    /// The reference is dropped at once, so IsVisible reports false while the fade still plays and
    /// Update does not call Hide a second time.
    /// </summary>
    public override void Hide()
    {
        if( container != null )
        {
            FadeOutAndDie(container);
            container = null;
        }
    }

    public override void Show()
    {
        // Check if already exists
        if( container != null ) return;

        container = new UIControl_Container();
        container.SetInfo(new UIControlInfo());
        container.Add(CreateEndButton());

        Game.uiSafeArea.Add(container);
    }

    private UIControl_Container CreateEndButton ()
    {
		UIControl_Container button = UIGroup_HomeButton.CreateHomeButtonTemplate();

		// In a battle that has started and not ended, a confirmation either ends the battle
		// outright when a retreat is already under way, or starts a retreat and turns the button
		// background red. In any other state the press goes straight to the home screen.
		Action<UIControl> clickDelegate = delegate(UIControl owner)
		{
            GameScreen_Town_Battle_Attack battleScreen = GetCurrentScreen<GameScreen_Town_Battle_Attack>();
            if (battleScreen != null && battleScreen.HasBattleStarted() && UIGroupState.hasBattleEnded == false)
            {
                if (battleScreen.world.retreatStarted == true)
                {
                    PopupWindows.DisplayConfirmPopUp(
                        UIText.Get("confirm"),
                        UIText.Get("confirm_end_battle_now"),
                        delegate
                        {
                            battleScreen.ForceEndBattle();
                        },
                        60, 60,
                        "okay_exclamation",
                        null,
                        true, true);
                }
                else
                {
                    PopupWindows.DisplayConfirmPopUp(
                        UIText.Get("confirm"),
                        UIText.Get("confirm_retreat"),
                        delegate
                        {
                            battleScreen.Retreat();
                            button.FindControl<UIControl_Sprite>("button_background", true).MakeInfoUnique().SetColor(UnityEngine.Color.red);
                            button.Realign();
                        },
                        60, 60,
                        "okay_exclamation",
                        null,
                        true, true, "confirmRetreat");
                }
            }
            else
			{
				GameScreen_Town_Home.GoTo();
			}
		};

		button.FindControl<UIControl_Button>().AddHandler((owner) =>
        {            
            // Treats an Escape key release as a press, but only while the button is visible and
            // can be interacted with.
            if(Input.GetKeyUp(KeyCode.Escape))
            {
                if(button.visible == true && button.CanInteract())
                {
                    clickDelegate.Invoke(owner);
                }
            }
            
            return true;
        }, clickDelegate);
        button.MakeInfoUnique().id = "battle_end_button";
		return button;
	}
}
