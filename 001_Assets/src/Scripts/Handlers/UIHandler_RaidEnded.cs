/*
 * Shows the end-of-raid result popup and decides where the player goes afterwards. Update runs
 * Initialise once, which fills the popup in: the title, how many stars are lit, counting-up loot
 * and destruction labels, and a home button that leaves the screen. If the game screen stops being
 * a battle screen, Update closes the popup. The static LeaveScreen picks the next destination: an
 * unlocked-henchman popup in single player, every third qualifying win a recommendation popup, and
 * otherwise the home town. The share path logs in if needed, posts a link and then shows the
 * boosted loot before leaving.
 */
using System;
using System.Collections.Generic;
using Priralin;
using UnityEngine;

public class UIHandler_RaidEnded : UIControlHandler
{
    public DEBattleSummary battleSummary;
    /// <summary>
    /// Static, so one flag is shared by every instance. Initialise resets it to false and
    /// SocialSharingSucceeded sets it to true.
    /// </summary>
    static public bool socialSharingSucceeded = false;
    private bool initialised = false;


    /// <summary>
    /// Setup is deferred to the first Update, so battleSummary must be assigned before that frame.
    /// A null summary is allowed and gives fixed fallback values.
    /// </summary>
    public override bool Update()
    {
        if (!initialised)
        {
            this.Initialise();
            this.initialised = true;
        }

        // Leaving the battle screen by any route closes this popup. Returning false reports that
        // the handler has finished.
        if (!(Game.currentScreen is GameScreen_Town_Battle))
        {

            UIControl_Container popUpWindow = this.owner as UIControl_Container;
            popUpWindow.FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation();

            return false;
        }

        return true;
    }


    /// <summary>
    /// Builds an icon button that shows the sharing bonus. Its second currency icon and text are
    /// dropped when nothing of that currency was taken.
    /// </summary>
    public static UIControl_Container CreateShareButton(DEBattleSummary battleSummary)
    {
        UIControl_Container popUpWindow = UIGroup.CreateIconButton( null, null, string.Empty, null, null );
        popUpWindow.MakeInfoUnique().align = "top center";
        popUpWindow.info.offset = "0, 2%ss";
        popUpWindow.info.size = "12%ss,12%ss";

        UIControl_Container innerContents = UISystem.CreateControl<UIControl_Container>("shareButtonContents");

        // The bonus is a fraction in settings. For example, 0.25 becomes "+25%" after rounding.
        innerContents.FindControl< UIControl_Label >("cashPercentageText", true).text = "+" + Mathf.RoundToInt(DE.settings.socialSharing_ResourceBonus * 100f) + "%";
        innerContents.FindControl< UIControl_Label >("badBluePercentageText", true).text = "+" + Mathf.RoundToInt(DE.settings.socialSharing_ResourceBonus * 100f) + "%";

        // A null summary also counts as zero of the second currency, so its icon and percentage
        // are removed.
        if (battleSummary == null || battleSummary.currencyBTaken <= 0)
        {
            innerContents.FindControl<UIControl>("badBlueIcon", true).RemoveFromTree();
            innerContents.FindControl< UIControl >("badBluePercentageText", true).RemoveFromTree();
        }

        popUpWindow.FindControl< UIControl_Container >("square_button_inner", true).Add( innerContents );

        return popUpWindow;
    }


    void ShareButtonPressed(UIControl_Container popUpWindow)
    {
        // Picks the text keys by game mode. The default is "singleplayer" with the level title. A
        // Town_Battle screen switches to "multiplayer", or to "mafiawar" when the honour indicator
        // is hidden, and uses the opponent's player name instead.
        Action shareLinkAction = delegate ()
        {
            string levelStringId = "singleplayer";
            string levelStringExtra = UIText.Get( "level_" + GameScreen_Town_Battle_Attack_SinglePlayer.levelId + "_title" );

            if (Game.currentScreenId == GameScreenId.Town_Battle)
            {
                levelStringId = "multiplayer";

                if (GameScreen_Town_Battle_Attack.removeHonourIndicator)
                {
                    levelStringId = "mafiawar";
                }

                levelStringExtra = (Game.currentScreen as GameScreen_Town_Battle).world.playerName;
            }

            // The Uri constructor throws if the localized text is not a valid absolute URI.
            Uri linkUri = new Uri( UIText.Get("share_link_" + levelStringId) );
            // Colour codes and the #PUSH/#POP markers are stripped so the shared title and
            // description are plain text.
            string title = UIColorCoding.StripColorCodes(UIText.Get( "share_title_" + levelStringId, levelStringExtra ) ).Replace("#PUSH", string.Empty ).Replace("#POP", string.Empty );
            string description = UIColorCoding.StripColorCodes(UIText.Get( "share_desc_" + levelStringId, levelStringExtra ) ).Replace("#PUSH", string.Empty ).Replace("#POP", string.Empty );
            Uri picUri = new Uri( UIText.Get("share_imglink_" + levelStringId) );

            FBManager.ShareLink(linkUri,
                title,
                description,
                picUri,
                delegate()
                {
                    SocialSharingSucceeded( popUpWindow );
                }
            );
        };

        // If there is no Facebook session, the user is first logged in with only the email read
        // permission, and the share runs in the login callback.
        if (!FBManager.IsLoggedIn)
        {
            List<string> permissions =  new List<string>();
            permissions.Add("email");

            FBManager.LoginWithReadPermissions(permissions, delegate ()
                {
                    shareLinkAction();
                }
            );
        }
        else
        {
            shareLinkAction();
        }
    }


    /// <summary>
    /// Runs as the share success callback. It locks both buttons, shows the loot with the bonus
    /// applied, and then leaves the screen after a short delay.
    /// </summary>
    void SocialSharingSucceeded(UIControl_Container popUpWindow)
    {
        // Disable share buttons.

        popUpWindow.FindControl< UIControl_Container >("shareButtonContents").FindControl<UIControl_Button>().enabled = false;
        popUpWindow.FindControl< UIControl_Container >("homeButtonContents").FindControl<UIControl_Button>().enabled = false;

        // Show new bonus amount.

        popUpWindow.FindControl< UIControl_Label >("cashText").text = "" + ((int) ( battleSummary.currencyATaken * ( 1 + DE.settings.socialSharing_ResourceBonus ) ) );
        popUpWindow.FindControl< UIControl_Label >("cashText").Add(RenderObjectManager.CreateUIEffect("Effects/UI/SocialSharingBonus", 2));

        // The label lookup is null-checked, so a popup without a second-currency label is left
        // untouched.
        if (battleSummary.currencyBTaken > 0 && popUpWindow.FindControl< UIControl_Label >("badBlueText") != null)
        {
            popUpWindow.FindControl<UIControl_Label>("badBlueText").text = "" + ((int)(battleSummary.currencyBTaken * (1 + DE.settings.socialSharing_ResourceBonus)));
            popUpWindow.FindControl< UIControl_Label >("badBlueText" ).Add(RenderObjectManager.CreateUIEffect("Effects/UI/SocialSharingBonus", 2));
        }

        // Realign star panel.
        popUpWindow.Realign();

        // Play sound.

        AudioManager.Play("social_sharing_bonus");

        // Wait a few seconds and then leave screen.

        System.DateTime startLeaving = System.DateTime.Now;

        // A per-frame handler that reports true while waiting and false once it has acted. After
        // more than 2 seconds of wall-clock time, it leaves the screen and starts the closing
        // animation.
        popUpWindow.AddHandler( delegate( UIControl c )
            {
                if ( ( System.DateTime.Now.Subtract( startLeaving ) ).TotalSeconds > 2 )
                {
                    LeaveScreen( this.battleSummary );
                    popUpWindow.FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation( false );

                    return false;
                }

                return true;
            }
        );

        UIHandler_RaidEnded.socialSharingSucceeded = true;
    }


    void Initialise()
    {
        // Clears any share result left over from an earlier popup.
        UIHandler_RaidEnded.socialSharingSucceeded = false;
        UIControl_Container popUpWindow = this.owner as UIControl_Container;

        // The extra stone sprite is optional in the layout, so it is removed only if it exists.
        if (popUpWindow.FindControl<UIControl_Sprite>("additional_stone", true) != null)
        {
            popUpWindow.FindControl<UIControl_Sprite>("additional_stone", true).RemoveFromTree();
        }

        // Points the closer at this window's id, so closing acts on the whole popup.
        popUpWindow.FindHandler<UIHandler_PopUpCloser>().rootControlId = popUpWindow.id;

        // Titles.

        PopupWindows.AdjustStoneImageToFullWidth( popUpWindow );

        // Buttons.

        bool allowSocialSharingForThisLocation = Game.lastKnownHomeTown != null && Game.lastKnownHomeTown.allowSocialSharing;

        // Sharing needs all of the following: the home town allows it, a summary exists, the
        // attacker won, and at least 10 of either currency was taken. For example, 5 of the first
        // and 12 of the second qualifies.
        bool createShareButton = allowSocialSharingForThisLocation && this.battleSummary != null && this.battleSummary.attackerWon && ((this.battleSummary.currencyATaken >= 10 || this.battleSummary.currencyBTaken >= 10));  //share button if won and got at least 10 resources
        UIControl_Container homeControl = UIGroup_HomeButton.CreateHomeButtonTemplate();
        homeControl.MakeInfoUnique().size = "100%,100%";

        // Tinted yellow when the raid qualifies for sharing and green otherwise. The tint uses the
        // value computed before the flag is overwritten below.
        UIGroup.TintButton( homeControl, createShareButton ? new Color( 1.0f, 0.85f, 0.0f ) : new Color( 0.0f, 1.0f, 0.0f ) );
        popUpWindow.FindControl<UIControl_Container>("homeButtonContents").Add( homeControl );
        // Tilts the home button's drawn object by 11 degrees around the screen's z axis.
        homeControl.FindControl<UIControl_DrawCall>().GetGameObject().transform.Rotate( Vector3.forward, 11.0f );

        // Home button as "continue".

        popUpWindow.FindHandler<UIHandler_PopUpCloser>().onCancelDelegate = delegate()
        {
            LeaveScreen( battleSummary );
        };

        // exit button
        homeControl.FindControl< UIControl_Button >().AddHandler( null, delegate( UIControl c )
            {
                LeaveScreen( battleSummary );
            }
        );

        // close
        homeControl.FindControl< UIControl_Button >().AddHandler( null, delegate( UIControl c )
            {
                popUpWindow.FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(false);
            }
        );

        // Sharing is currently disabled.
        createShareButton = false;
        if (createShareButton)
        {
            UIControl_Container shareButton = UIHandler_RaidEnded.CreateShareButton( this.battleSummary );
            shareButton.MakeInfoUnique().size = "100%,100%";
            UIGroup.TintButton( shareButton, new Color( 0.0f, 0.85f, 0.0f ) );
            popUpWindow.FindControl<UIControl_Container>("shareButtonContents").Add( shareButton );
            shareButton.FindControl<UIControl_DrawCall>().GetGameObject().transform.Rotate( Vector3.forward, 11.0f );

            // Share button as "Yes".
            shareButton.FindControl< UIControl_Button >().AddHandler
            (
                null,
                delegate( UIControl c )
                {
                    ShareButtonPressed( popUpWindow );
                }
            );
        }
        else
        {
            // Without a share button, the home button container is moved by a fixed offset.
            popUpWindow.FindControl<UIControl_Container>("homeButtonContents").MakeInfoUnique().offset = "-12.5%,-13.5%";
        }

        // Information.

        if (this.battleSummary != null && this.battleSummary.attackerWon == false)
        {
            popUpWindow.FindControl<UIControl_Container>("rays").RemoveFromTree();
            popUpWindow.Realign();
            PopupWindows.SetTitle( popUpWindow, UIText.Get( "battle_lost" ) );
        }
        else
        {
            PopupWindows.SetTitle( popUpWindow, UIText.Get( "battle_won" ) );
        }

        // Defaults to three stars when there is no summary.
        int targetStars = this.battleSummary != null ? this.battleSummary.starsAwarded : 3;

        // Each star slot past the awarded count is switched to "star_flat". With 1 star, star1 and
        // star2 go flat. UIHandler_RaidEnded_StarScale checks this sprite id to skip the award
        // effect for unearned stars.
        for ( int i = 0; i < 3; i++ )
        {
            if ( i + 1 > targetStars )
            {
                UIControl_Sprite sprite = popUpWindow.FindControl< UIControl_Container >( "star" + i ).FindControl< UIControl_Sprite >();
                sprite.MakeInfoUnique().spriteId = "star_flat";
                sprite.Realign();
            }
        }

        // The numbers are fixed fallbacks used only when there is no summary.
        SetupTextAnimation( "cashText", this.battleSummary != null ? this.battleSummary.currencyATaken : 9999, false, false );
        SetupTextAnimation( "badBlueText", this.battleSummary != null ? this.battleSummary.currencyBTaken : 8888, false, false );
        SetupTextAnimation( "honourText", this.battleSummary != null ? this.battleSummary.attackersPointChange : 20, false, false );
        // Destruction is stored as a fraction and shown as a truncated percentage, so 0.734 shows
        // as 73%. Its label is the only one that can play the counting sound, and only when some
        // destruction happened.
        SetupTextAnimation( "destructionText", this.battleSummary != null ? (int)( this.battleSummary.percentageDestroyed * 100.0f ) : 98, true, ( this.battleSummary != null && this.battleSummary.percentageDestroyed > 0.0f ) );

        // Special adjustments for singleplayer/mafia war.

        if  ( ( Game.currentScreen is GameScreen_Town_Battle_Attack_SinglePlayer ) || GameScreen_Town_Battle_Attack.removeHonourIndicator )
        {
            popUpWindow.FindControl<UIControl_Container>("honourPanel", true).RemoveFromTree();
        }
        else
        {
            GameScreen_Town_Battle_Attack gameScreen = Game.currentScreen as GameScreen_Town_Battle_Attack;

            if (gameScreen != null && gameScreen.isShowdownRaid)
            {
                popUpWindow.FindControl<UIControl_Sprite>("honourIconSprite", true).MakeInfoUnique().spriteId = "icon_crown";
            }
        }
    }

    /// <summary>
    /// Adds a per-frame handler that counts the label from 0 to targetValue over 2.5 seconds of
    /// unscaled time, so game time scaling does not slow it. For example, a target of 400 at 1.0 s
    /// gives a factor of 0.4 and shows 160.
    /// </summary>
    private void SetupTextAnimation( string controlId, int targetValue, bool addPercentSign = false, bool doSoundEffect = false )
    {
        float timer = 0.0f;
        int soundHandler = -1;

        (owner as UIControl_Container).FindControl<UIControl_Label>(controlId).AddHandler(
            delegate
            {
                timer += Time.unscaledDeltaTime;
                float factor = Mathf.Clamp01( timer / 2.5f );

                int value = (int) ( targetValue * factor );
                (owner as UIControl_Container).FindControl<UIControl_Label>(controlId).text = value + (addPercentSign ? "%" : string.Empty );

                (owner as UIControl_Container).FindControl<UIControl_Container>("lootPanel").Realign();

                bool playing = timer < 2.5f;

                // The counting sound starts at most once. On the first frame past 2.5 s it is
                // stopped and the end cue plays. The handler then returns false, so the end cue
                // fires only once.
                if (playing && doSoundEffect && soundHandler < 0)
                {
                    soundHandler = AudioManager.Play("results_count");
                }
                else if (!playing && soundHandler >= 0)
                {
                    AudioManager.Stop(soundHandler);
                    AudioManager.Play("results_count_end");
                }

                return playing;
            }
        );
    }

    /// <summary>
    /// Requires a non-null summary, because it reads percentageDestroyed and attackerWon.
    /// </summary>
    public static void LeaveScreen( DEBattleSummary summary )
    {
        // Stops any counting sound still running when the player leaves before the animation
        // finishes.
        AudioManager.StopAll( "results_count" );

        if ( Game.currentScreen is GameScreen_Town_Battle_Attack_SinglePlayer )
        {
            // An unlocked henchman in single player replaces the normal exit. The boss info popup
            // is shown, and going home is deferred to that popup's cancel.
            DEHenchman henchman = DEHenchmen.GetUnlockedHenchman( Game.lastKnownHomeTown, GameScreen_Town_Battle_Attack_SinglePlayer.levelId, summary.percentageDestroyed );

            if ( henchman != null )
            {
                AudioManager.Play( "henchman_unlocked" );

                UIControl_Container popUpWindow = PopupWindow_BossSelect.DisplayBossInfoPopUp( henchman );

                if ( popUpWindow != null )
                {
                    UIHandler_PopUpCloser popUpCloser = popUpWindow.FindHandler< UIHandler_PopUpCloser >();

                    if ( popUpCloser != null )
                    {
                        popUpCloser.onCancelDelegate = delegate()
                        {
                            GameScreen_Town_Home.GoTo();
                        };
                    }
                }


                return;
            }

        }

        // Show "recommend us" popup.
        // Include conditions:
        //  - attacker won with more than 90% destruction.
        //  - player has not done before.
        //  - every 3 such attacks.

        if ( DE.settings.enableRatingRequestWindow && summary.attackerWon && summary.percentageDestroyed > 0.9f && PlayerPrefs.GetInt("RecommendedGame", 0) != 1 && Game.currentScreen is GameScreen_Town_Battle )
        {
            int counter = PlayerPrefs.GetInt("RecommendedGameCounter");
            // The counter cycles 1, 2, 0. For example, a stored 2 becomes 0, so the popup shows on
            // every third qualifying win, and the popup's callback goes home.
            counter = ( counter + 1 ) % 3;

            PlayerPrefs.SetInt("RecommendedGameCounter", counter );

            if ( counter == 0 )
            {
                PopupWindow_LoveCrimeCoast.Display( delegate()
                    {
                        GameScreen_Town_Home.GoTo();
                    }
                );
                return;
            }
        }

        GameScreen_Town_Home.GoTo();
    }
}
