/*
 * Builds the leaderboards popup as a tabbed window and fills each tab from server replies. Each
 * tab delegate creates an empty container, shows a loading message, sends a request and fills the
 * container when the reply arrives. Global and local player lists go through
 * LeaderboardRequestCallback into CreateLeaderboardControls, and group lists go through
 * CreateTopMafiaControls. The showdown tab goes through Leaderboard.Request and
 * ShowdownLeaderboardRequestCallback, which adds a tournament header with join, raid, arena, hood
 * and switch controls. Shared static state is lastLeaderboardTab, which picks the preselected tab
 * on the next Display, plus two container fields that name the container a pending reply fills.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Priralin;

static public class PopupWindow_Leaderboards
{
	/// <summary>
	/// Holds the country code appended to the flag image url in Display; when null or empty, no
	/// flag image is added to the local tab.
	/// </summary>
	public static string localCountryCode; // set externally

	/// <summary>
	/// Values line up with the tabs Display creates; Showdown is only used when the showdown tab is
	/// shown.
	/// </summary>
	private enum LeaderboardTab { Global, Local, Mafias, Showdown, Search };
	/// <summary>
	/// Being static, this survives between Display calls: every tab delegate sets it when it builds
	/// its content, and Display passes a true selected flag only to the matching tab, so reopening
	/// the window starts on the last tab viewed.
	/// </summary>
	static private LeaderboardTab lastLeaderboardTab = LeaderboardTab.Global;

	/// <summary>
	/// Creates the tabbed window, decorates the local tab with a flag image, and ties the window's
	/// open state to UIGroupState.leaderboardWindow.
	/// </summary>
	static public void Display() 
	{
        // Both branches assign this, so the tab lookup below always has a window to search.
        UIControl_Container result;
        string flagImageFake = "#00000000....";
        // The A/B value "showdown_enabled" defaults to true. When true, five tabs are created with
        // widths 20, 20, 20, 25 and 15 percent, summing to 100. Otherwise the showdown tab is left
        // out, the first tab is titled top_players, and the widths are 20, 20, 20 and 15.
        if( DEABTestManager.GetBoolValue(Game.lastKnownHomeTown.worldId,"showdown_enabled",true)) {
            // Each PopUpTab gets its label, the delegate that builds its content, its size and a
            // selected flag. The local tab also gets the id "localtab" so it can be found again
            // below.
            result = PopupWindow_Tabbed.Display(UIText.Get("leaderboards"),true,
                PopUpTab.Create(UIText.Get("global"), GlobalTabDelegate, "20%ss, 100%", lastLeaderboardTab == LeaderboardTab.Global),
                PopUpTab.Create(UIText.Get("local")+flagImageFake, LocalTabDelegate, "20%ss, 100%", lastLeaderboardTab == LeaderboardTab.Local, "localtab"),
                PopUpTab.Create(UIText.Get("top_mafias"), TopGroupsTabDelegate, "20%ss, 100%", lastLeaderboardTab == LeaderboardTab.Mafias), 
                PopUpTab.Create(UIText.Get("showdown"), ShowdownTabDelegate, "25%ss,100%", lastLeaderboardTab == LeaderboardTab.Showdown), 
                PopUpTab.Create(UIText.Get("search"), SearchTabDelegate, "15%ss,100%", lastLeaderboardTab == LeaderboardTab.Search)
            );
        } else {
            result = PopupWindow_Tabbed.Display(UIText.Get("leaderboards"),true,
                PopUpTab.Create(UIText.Get("top_players"), GlobalTabDelegate, "20%ss, 100%", lastLeaderboardTab == LeaderboardTab.Global),
                PopUpTab.Create(UIText.Get("local")+flagImageFake, LocalTabDelegate, "20%ss, 100%", lastLeaderboardTab == LeaderboardTab.Local, "localtab"),
                PopUpTab.Create(UIText.Get("top_mafias"), TopGroupsTabDelegate, "20%ss, 100%", lastLeaderboardTab == LeaderboardTab.Mafias), 
                PopUpTab.Create(UIText.Get("search"), SearchTabDelegate, "15%ss,100%", lastLeaderboardTab == LeaderboardTab.Search)
            );
        }

	    // Finds the local tab by the id it was given at creation; the result is checked for null
	    // before use.
	    UIControl_Container tab = result.FindControl<UIControl_Container>("localtab",true);

		// The flag image is added only when the local tab was found and a country code has been
		// set.
		if(tab != null && !string.IsNullOrEmpty(localCountryCode)) {
			UIControl_Container container = UISystem.CreateControl<UIControl_Container>("www_image");
			if(container != null) {				
				// The url is a fixed base plus the country code plus a png extension. Info is made
				// unique before its fields are written, and the later lines reach it through
				// container.info.
				container.MakeInfoUnique().url = "https://cdn.example/flags/"+localCountryCode+".png";
				container.info.height = "65%";
                // Width is 65 percent of height ("%h"), so with height 65% the image stays square
                // to the tab's height.
                container.info.width = "65%h";
				container.info.offset = "-10%h,0"; // hacky: give the button enough room for the text field overlap
                container.info.align = "right";
				container.info.zOffset = -0.001f;
				tab.Add(container);
			}
		}
		
		// The getter and setter lambdas link the window to UIGroupState.leaderboardWindow, so the
		// window's open state and that flag follow each other.
		PopupWindows.BindPopupToVariable(result, () => UIGroupState.leaderboardWindow, (b) => { UIGroupState.leaderboardWindow = b; } );
	}

    /// <summary>
    /// Builds the search tab. An outer container holds an inner one sized to the top half, and the
    /// inner one holds the search input page. A click validates the input, swaps the page for a
    /// "searching" message and sends a search. The reply then replaces everything inside the outer
    /// container with the result list.
    /// </summary>
    static private UIControl_Container SearchTabDelegate()
    {
        lastLeaderboardTab = LeaderboardTab.Search;
        UIControl_Container outer = UISystem.CreateControl<UIControl_Container>("empty_container");
        UIControl_Container container = UISystem.CreateControl<UIControl_Container>("empty_container");
        outer.Add(container);
        // The combo box and text input handlers are looked up on this page, so the page template
        // must contain both.
        UIControl_Container searchInputPage = UISystem.CreateControl<UIControl_Container>("searchInputPage");

        container.MakeInfoUnique().size = "100%,50%";
        container.MakeInfoUnique().align = "top";
        UIHandler_ComboBox combobox = searchInputPage.FindHandler<UIHandler_ComboBox>();

        // The lambda captures combobox, container and outer, so each search tab instance searches
        // and redraws only its own controls.
        UIButtonClickHandler_Delegate reCreateRequest = new UIButtonClickHandler_Delegate(() =>
        {
            // Until a combo box option is chosen, a click does nothing.
            if (combobox.selectedOption == null) { return; } // haven't selected an option

            UIControl_Label inputLabel = container.FindControl<UIControl_Label>("input", true);
            if (inputLabel != null)
            {
                // An empty or null search text reports a message and sends nothing.
                if (inputLabel.text == null || inputLabel.text.Length == 0)
                {
                    UserMessages.ReportId("type_an_alliance_name");
                    return; // user hasn't typed anything
                }
            }

            // Removes the input page from the inner container, so the user sees only the searching
            // message until the reply comes back.
            container.RemoveAll();
            container.Add(PopupWindows.CreateMessageControl(UIText.Get("searching")));

            DEServerRequest request = new DEServerRequest();
            // Only an option whose id is exactly "player_search" sends a player search; any other
            // selected option sends "group_search".
            request.SetString("action", combobox.selectedOption.id == "player_search" ? "player_search" : "group_search");
            request.SetString("searchTerm", inputLabel.text);
            request.SetResponseCallback((responseData) =>
            {
                // Clearing the outer container drops the inner container, including the searching
                // message, before the results are added.
                outer.RemoveAll();

                // The reply's isPlayerList flag, not the option the user chose, decides which list
                // builder draws the results.
                if (responseData.GetBool("isPlayerList"))
                {
                    DataItemList<PlayerSummary> list = DataItemList<PlayerSummary>.FromData(responseData);
                    // Passing false shows trophies rather than showdown points, and an empty list
                    // shows the no-results message.
                    outer.Add(CreateLeaderboardControls(list,false));
                }
                else
                {
                    // Passing false leaves out the tournament advert and hides the points label
                    // and icon on each row.
                    outer.Add(CreateTopMafiaControls(responseData, false));
                }
            });
            Game.serverConnection.Enqueue(request);
        });

        // The click handler sits on the button nested inside the "createButton" container, whose
        // labels are then set to the "search" text.
        searchInputPage.FindControl<UIControl_Container>("createButton", true).FindControl<UIControl_Button>(true).AddHandler(reCreateRequest);
        searchInputPage.FindControl<UIControl_Container>("createButton", true).SetTextIdInChildLabels("search");
        // The keyboard is raised as soon as the tab content is built, before anything is typed.
        searchInputPage.FindHandler<UIHandler_TextInput>().BringUpKeyboard();

        container.Add(searchInputPage);

        return outer;
    }
    /// <summary>
    /// Gates the showdown tab on power. The A/B value "showdown_minpower" (default 2000) is
    /// compared with the home town's best attained defense. Example: minimum 2000 and defense 1500
    /// shows the required-power message with "2000". A defense of 2000 or more requests the
    /// showdown leaderboard instead.
    /// </summary>
    static private UIControl_Container ShowdownTabDelegate() 
    {
        int minPower = DEABTestManager.GetIntValue(Game.lastKnownHomeTown.worldId,"showdown_minpower",2000);
        if (minPower > Game.lastKnownHomeTown.CalcBestAttainedDefense())
        {
            lastLeaderboardTab = LeaderboardTab.Showdown;
            UIControl_Container requiredPowerText = UISystem.CreateControl<UIControl_Container>("empty_container");
            // The container is emptied before the message is added, so only the message is shown.
            requiredPowerText.RemoveAll();
            UIControl messageCont = PopupWindows.CreateMessageControl(UIText.Get("showdown_required_power", minPower.ToString()));
            // Shifts the message by the same offset AddLoadingMessage uses.
            messageCont.MakeInfoUnique().offset = "0, -14%ss";
            requiredPowerText.Add(messageCont);
            return requiredPowerText;
        }
        else
        {
            lastLeaderboardTab = LeaderboardTab.Showdown;
            UIControl_Container container = UISystem.CreateControl<UIControl_Container>("empty_container");
            AddLoadingMessage(container);
            // The reply handler fills whatever this field holds when the reply arrives; it is set
            // only on this path, not when the power gate shows the message.
            ShowdownLeaderboardRequestCallback_cont = container;
            // The last two arguments match the hood id and arena id passed by the hood and arena
            // menus below; here both are -1.
            Leaderboard.Request(ShowdownLeaderboardRequestCallback, -1, -1);
            return container;
        }
    }
	/// <summary>
	/// Target container for showdown replies. It is set by ShowdownTabDelegate and read again when
	/// a join click runs, so rebuilding the showdown tab redirects later replies to the new
	/// container.
	/// </summary>
	static private UIControl_Container ShowdownLeaderboardRequestCallback_cont;
    /// <summary>
    /// Redraws the showdown tab from a reply. It builds the player list with showdown points, then,
    /// if the reply carries tourneyData, inserts a header into the list's grid. The header holds
    /// one action row: a raid button, a join button or waiting text. It also fills labels and sets
    /// up arena, hood and switch buttons that request this callback again. The finished list is
    /// added to the stored container at the end.
    /// </summary>
    static void ShowdownLeaderboardRequestCallback(DataItemList<PlayerSummary> leadeboard, DEObjectData responseData)
    {
		if(ShowdownLeaderboardRequestCallback_cont == null) {
			DEDebug.LogError("LeaderboardRequestCallback_cont == null");
		}
        ShowdownLeaderboardRequestCallback_cont.RemoveAll();
		
		// True swaps the points icon for a crown and shows each player's totalPoints.
		UIControl created = PopupWindow_Leaderboards.CreateLeaderboardControls(leadeboard, true);

        DEObjectData tourneyData = responseData.GetData("tourneyData");
        // Without tourneyData, or when the built control is not a container, only the plain list
        // is shown.
        if (tourneyData != null && created is UIControl_Container)
        {
            UIControl_Grid grid = (created as UIControl_Container).FindControl<UIControl_Grid>(true);
            if (grid != null)
            {
                // The header goes in with position argument 0, and the action row below with 1, so
                // both come before the player rows.
                UIControl_Container controlToAdd = (grid as UIControl_Grid).Add(UISystem.CreateControl<UIControl_Container>("tourney_header"), false, 0);
                DEShowdown tourney = DEObjectData.FromObjectData<DEShowdown>(tourneyData.GetData("tourney"));
                DEShowdownArena arena = DEObjectData.FromObjectData<DEShowdownArena>(tourneyData.GetData("arena"));
                DEShowdownHood hood = DEObjectData.FromObjectData<DEShowdownHood>(tourneyData.GetData("hood"));
                // A negative hood or arena id is treated below as the player not being placed in
                // any hood or arena.
                int playersHoodId = responseData.GetInt("playersHoodId");
                int playersArenaId = responseData.GetInt("playersArenaId");

                // Set in the reply to the join request, so the joined message and sound play on
                // the redraw after joining.
                if (responseData.GetBool("justJoined"))
                {
                    UserMessages.ReportId("showdown_you_have_joined");
                    AudioManager.Play("mafia_wars_joined");
                }

                DEShowdownArena targetArena = null;
                {
                    // The arena the server offers to join arrives as serialized bytes; without it,
                    // the join button cannot appear.
                    byte[] targetArenaData = responseData.GetBytes("targetArena");
                    if (targetArenaData != null)
                    {
                        targetArena = DEDeserializer.FromBytes<DEShowdownArena>(targetArenaData); // server sent the arena to join to
                    }
                }

                // Three cases, checked in order. A player placed in a hood and arena of a tourney
                // that has not ended gets a raid button. Otherwise, if joining is open and a
                // target arena was sent, a join button is shown. Otherwise a wait-for-next-season
                // text is shown.
                if (playersHoodId >= 0 && playersArenaId >= 0 && !tourney.HasEnded())
                {
                    {
                        UIControl_Container raidButton = UIGroup.CreateTextCurrencyButton(UIText.Get("showdown_do_next_raid"), Game.lastKnownHomeTown.raidCost, null, Color.red);
                        raidButton.MakeInfoUnique().size = "60%ss, 9%ss";
                        raidButton.info.align = "center";
                        raidButton.FindControl<UIControl_Button>(true).AddHandler(null, (UIControl cw) =>
                        {
                            // Funds are checked first, then available units; the attack screen
                            // opens only when both checks pass.
                            if (!Game.lastKnownHomeTown.HasCurrencyAmount(Game.lastKnownHomeTown.raidCost))
                            {
                                UserMessages.ReportId("not_enough_funds");
                                return;
                            }
                            if (Game.lastKnownHomeTown.ListAvailableUnits(true).Count == 0)
                            {
                                UserMessages.ReportId("you_need_an_army");
                            }
                            else
                            {
                                GameScreen_Town_Battle_Attack.GoTo();
                            }
                        });
                        grid.Add(raidButton, false, 1);
                    }
                }
                else if (tourney.PlayersCanJoin() && targetArena != null)
                {
                    // The green button shows the target arena's join cost.
                    UIControl_Container joinButton = UIGroup.CreateTextCurrencyButton(UIText.Get("showdown_join_now"), targetArena.GetCostToJoin(), null, new Color(0.0f, 0.8f, 0.0f, 1.0f));
                    joinButton.MakeInfoUnique().size = "60%ss, 9%ss";
                    joinButton.info.align = "center";
                    joinButton.FindControl<UIControl_Button>(true).AddHandler(null, (cw) =>
                    {
                        // A click chains four steps: the rules tip, a confirm popup with the cost,
                        // a currency offer, then deduction. Only after a successful deduction is
                        // the "showdown_join" request sent. Its reply re-enters this callback with
                        // the reply data, which redraws the tab and can trigger the joined
                        // message.
                        PopupWindows.DisplayDismissableTipPopUp("showdown_rules", UIText.Get("the_rules"), UIText.Get("showdown_rules"), () =>
                        {
                            PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("confirm"), UIText.Get("showdown_join_for", targetArena.GetCostToJoin().ToUIString()), () =>
                            {
                                PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown, targetArena.GetCostToJoin(), () =>
                                {
                                    if (Game.lastKnownHomeTown.DeductCurrency(targetArena.GetCostToJoin(), "join_showdown", "join_showdown"))
                                    {
                                        // Empties the stored container before the join request, so
                                        // the old list is gone until the reply redraws it.
                                        ShowdownLeaderboardRequestCallback_cont.RemoveAll();
                                        DEServerRequest request = new DEServerRequest();
                                        request.SetString("action", "showdown_join");
                                        request.SetResponseCallback((DEObjectData data) =>
                                        {
                                            PopupWindow_Leaderboards.ShowdownLeaderboardRequestCallback(DataItemList<PlayerSummary>.FromData(data),data);
                                        });

                                        Game.serverConnection.Enqueue(request);
                                    }
                                    else
                                    {
                                        DEDebug.LogError("Unable to deduct currency for showdown? How?");
                                    }
                                }, "showdown_join");
                            },60,60,"okay","cancel");
                        }, 90, 90, "okay_exclamation");
                    });
                    {
                        // The label's handler shows the remaining join time and returns true to
                        // stay attached. Once timeLeftToJoin is zero or less, it removes the whole
                        // join button and returns false.
                        UIControl_Label centralText = joinButton.FindControl<UIControl_Label>("centralText", true);
                        centralText.MakeInfoUnique().SetColor(new Color(1.0f, 1.0f, 0.0f, 1.0f));
                        centralText.info.fontSize = "5%ss";
                        centralText.AddHandler((UIControl cw) =>
                        {
                            centralText.text = UIText.ToStandardTimeString(tourney.timeLeftToJoin,true);
                            if (tourney.timeLeftToJoin <= TimeSpan.Zero)
                            {
                                joinButton.RemoveFromTree();
                                return false;
                            }
                            return true;
                        });
                    }
                    grid.Add(joinButton, false, 1);
                }
                else
                {
                    // Shown when the player is not placed and no join is offered; the label is
                    // added only if the template creates one.
                    UIControl_Label mediumText = UISystem.CreateControl<UIControl_Label>("mediumText");
                    if (mediumText != null)
                    {
                        mediumText.MakeInfoUnique();
                        mediumText.info.align = "center";
                        mediumText.info.textAlign = "center";
                        mediumText.text = UIText.Get("showdown_wait_next_season");
                        grid.Add(mediumText, false, 1);
                    }
                }

                // Every header label and button below is set up only when tourney, arena and hood
                // all parsed. The season label's handler rewrites the time to the end each time it
                // runs and returns true to keep running.
                if (tourney != null && arena != null && hood != null)
                {
                    ((UIControl_Label)controlToAdd.FindControl<UIControl_Label>("season_ends_in", true)).AddHandler((owner) =>
                    {
                        (owner as UIControl_Label).text = UIText.Get("bigheist_season_ends_in", UIText.TimeSpanToUserFriendlyLongString(tourney.timeToEnd));
                        return true;
                    });

                    // When the shown hood and arena are the player's own, the location label says
                    // "you are in" and gets a black 1,1 drop shadow; otherwise it reads as a plain
                    // location.
                    if (playersHoodId == hood.id && playersArenaId == arena.id)
                    {
                        controlToAdd.FindControl<UIControl_Label>("arena_location", true).text = UIText.Get("bigheist_you_are_in", "#FFD700FF" + UIText.Get(hood.titleTextId), "#FFD700FF" + UIText.Get(arena.titleTextId));
                        controlToAdd.FindControl<UIControl_Label>("arena_location", true).MakeInfoUnique().dropShadow = true;
                        controlToAdd.FindControl<UIControl_Label>("arena_location", true).info.dropShadowOffset = "1,1";
                        controlToAdd.FindControl<UIControl_Label>("arena_location", true).info.dropShadowColor = "black";
                    }
                    else
                    {
                        controlToAdd.FindControl<UIControl_Label>("arena_location", true).text = UIText.Get("bigheist_location", "#FFD700FF" + UIText.Get(hood.titleTextId), "#FFD700FF" + UIText.Get(arena.titleTextId));
                    }
                    // Recomputes shield time from the reply's expiry and DE.serverNow on each
                    // call, clamped at zero. Example: an expiry 10 minutes in the past gives zero
                    // rather than a negative span.
                    Func<TimeSpan> shieldTimeLeft = () =>
                    {
                        TimeSpan timeLeft = responseData.GetDate("shieldExpiry") - DE.serverNow;
                        if (timeLeft < TimeSpan.Zero)
                        {
                            timeLeft = TimeSpan.Zero;
                        }
                        return timeLeft;
                    };
                    // A live shield countdown is shown only when the player is viewing their own
                    // hood and arena and the shield has time left. Otherwise the same label shows
                    // the required power when the reply gives a value above its default of 0.
                    if (playersHoodId == hood.id && playersArenaId == arena.id && shieldTimeLeft() > TimeSpan.Zero)
                    {
                        UIControl_Label shieldLabel = controlToAdd.FindControl<UIControl_Label>("bottomText", true);
                        shieldLabel.MakeInfoUnique();
                        shieldLabel.AddHandler((UIControl cw) =>
                        {
                            shieldLabel.text = UIText.Get("showdown_shield", UIText.TimeSpanToUserFriendlyLongString(shieldTimeLeft()));
                            return true;
                        });
                    }
                    else
                    {
                        int requiredPower = responseData.GetInt("requiredPower",0);
                        if (requiredPower > 0)
                        {
                            controlToAdd.FindControl<UIControl_Label>("bottomText", true).text = UIText.Get("required_power", requiredPower.ToString()) + " - " + UIText.Get("matchmaking_changes");
                        }
                    }

                    // Create prize text
                    {
                        // The prize text needs at least three prizes and uses the first three
                        // amounts; with fewer, a fixed placeholder text is shown.
                        List<DECurrencyAmount> prizes = arena.GetPrizes();
                        if (prizes != null && prizes.Count >= 3)
                        {
                            controlToAdd.FindControl<UIControl_Label>("prizes", true).text = UIText.Get("bigheist_prizes", "#FFD700FF" + prizes[0].amount.ToString(), "#FFD700FF" + prizes[1].amount.ToString(), "#FFD700FF" + prizes[2].amount.ToString());
                        }
                        else
                        {
                            controlToAdd.FindControl<UIControl_Label>("prizes", true).text = "* prizes not yet defined *";
                        }
                    }

                    // The arena menu is built at click time by reading keys arena0, arena1 and so
                    // on until one is missing. An arena is enabled only when its id is at most the
                    // player's arena id, unless "showdown_displayallarenas" is on. Example: with
                    // playersArenaId 2, arenas 0 to 2 are enabled and 3 is not; with -1, none are.
                    // Choosing one re-requests with the current hood.
                    controlToAdd.FindControl<UIControl_Container>("button_arenas", true).FindControl<UIControl_Button>(true).AddHandler(null, (cw) =>
                    {
                        // Populate the menu
                        {
                            PopUpMenuBuilder menu = new PopUpMenuBuilder();
                            for (int i = 0; tourneyData.ContainsKey("arena" + i); i++)
                            {
                                DEShowdownArena arenaOption = DEObjectData.FromObjectData<DEShowdownArena>(tourneyData.GetData("arena" + i));
                                if (arenaOption != null)
                                {
                                    bool enabled = arenaOption.id <= playersArenaId;
                                    if (DEABTestManager.GetBoolValue(Game.lastKnownHomeTown.worldId, "showdown_displayallarenas", false))
                                    {
                                        enabled = true;
                                    }
                                    menu.AddButton(UIText.Get(arenaOption.titleTextId), (cw0) =>
                                    {
                                        Leaderboard.Request(ShowdownLeaderboardRequestCallback, hood.id, arenaOption.id);
                                    }, -1, enabled);
                                }
                            }
                            menu.Display();
                        }
                    });
                    // The hood menu reads hood0, hood1 and so on the same way. Every hood is
                    // enabled, and choosing one re-requests with the currently shown arena.
                    controlToAdd.FindControl<UIControl_Container>("button_hoods", true).FindControl<UIControl_Button>(true).AddHandler(null, (cw) =>
                    {
                        // Populate the menu
                        {
                            PopUpMenuBuilder menu = new PopUpMenuBuilder();
                            for (int i = 0; tourneyData.ContainsKey("hood" + i); i++)
                            {
                                DEShowdownHood hoodOption = DEObjectData.FromObjectData<DEShowdownHood>(tourneyData.GetData("hood" + i));
                                if (hoodOption != null)
                                {
                                    menu.AddButton(UIText.Get(hoodOption.titleTextId), (cw0) =>
                                    {
                                        Leaderboard.Request(ShowdownLeaderboardRequestCallback, hoodOption.id, arena.id);
                                    }, -1, true);
                                }
                            }
                            menu.Display();
                        }
                    });

                    // Switching is offered only when the shown hood is not the player's and the
                    // player is in the shown arena. The confirmed request moves the player, and
                    // its reply reloads this hood and arena. In every other case the switch button
                    // is disabled and greyed.
                    if (hood.id != playersHoodId)
                    {
                        if (playersArenaId == arena.id)
                        {
                            controlToAdd.FindControl<UIControl_Container>("button_switch", true).FindControl<UIControl_Button>(true).AddHandler(null, (cw) =>
                            {
                                PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("confirm"), UIText.Get("bigheist_switch_hoods_confirm"), () =>
                                {
                                    DEServerRequest request = new DEServerRequest();
                                    request.SetString("action", "tourney_switch_hoods");
                                    request.SetInt("hoodId", hood.id);
                                    request.SetResponseCallback((resp) =>
                                    {
                                        Leaderboard.Request(ShowdownLeaderboardRequestCallback, hood.id, arena.id);
                                    });
                                    Game.serverConnection.Enqueue(request);
                                }, 60, 60, "okay", "cancel");
                            });
                        }
                        else
                        {
                            controlToAdd.FindControl<UIControl_Container>("button_switch", true).FindControl<UIControl_Button>(true).enabled = false;
                            controlToAdd.FindControl<UIControl_Container>("button_switch", true).FindControl<UIControl_NineSlice>("button_background", true).MakeInfoUnique().SetColor(Color.gray);
                        }
                    }
                    else // no need to switch
                    {
                        controlToAdd.FindControl<UIControl_Container>("button_switch", true).FindControl<UIControl_Button>(true).enabled = false;
                        controlToAdd.FindControl<UIControl_Container>("button_switch", true).FindControl<UIControl_NineSlice>("button_background", true).MakeInfoUnique().SetColor(Color.gray);
                    }
                    // Unless "showdown_view_leaderboard_before_joining" is on, a player without a
                    // hood or arena gets the arena and hood buttons disabled and greyed, so they
                    // cannot browse other arenas.
                    if (!DEABTestManager.GetBoolValue(Game.lastKnownHomeTown.worldId, "showdown_view_leaderboard_before_joining",false))
                    {
                        if (playersArenaId < 0 || playersHoodId < 0)
                        {
                            controlToAdd.FindControl<UIControl_Container>("button_arenas", true).FindControl<UIControl_Button>(true).enabled = false;
                            controlToAdd.FindControl<UIControl_Container>("button_arenas", true).FindControl<UIControl_NineSlice>("button_background", true).MakeInfoUnique().SetColor(Color.gray);
                            controlToAdd.FindControl<UIControl_Container>("button_hoods", true).FindControl<UIControl_Button>(true).enabled = false;
                            controlToAdd.FindControl<UIControl_Container>("button_hoods", true).FindControl<UIControl_NineSlice>("button_background", true).MakeInfoUnique().SetColor(Color.gray);
                        }
                    }
                }
            }
        }
        // The list is added last; the header was inserted into its grid beforehand.
        ShowdownLeaderboardRequestCallback_cont.Add(created);
    }

    /// <summary>
    /// Replaces everything in the given container with a loading message. The tab delegates use it
    /// so a tab shows something until its reply arrives.
    /// </summary>
    public static void AddLoadingMessage(UIControl_Container c) 
    {
        c.RemoveAll();
        UIControl loadingMessage = PopupWindows.CreateMessageControl(UIText.Get("loading"));
        loadingMessage.MakeInfoUnique().offset = "0, -14%ss";
        c.Add(loadingMessage);
    }

	/// <summary>
	/// Builds the top groups tab. It requests "group_topgroups1" and, on reply, replaces the
	/// loading message with the group list, including trophies and the tournament advert. The
	/// container is captured by the lambda, not kept in a static field.
	/// </summary>
	static private UIControl_Container TopGroupsTabDelegate() 
	{
		lastLeaderboardTab = LeaderboardTab.Mafias;
		UIControl_Container retv = UISystem.CreateControl<UIControl_Container>("empty_container");
		AddLoadingMessage(retv);

        DEServerRequest request = new DEServerRequest();
        request.SetString("action", "group_topgroups1");
        request.SetResponseCallback((responseData) =>
        {
            retv.RemoveAll();
            UIControl created = CreateTopMafiaControls(responseData, true, "mafia_list_item");
            retv.Add(created);
        });
        Game.serverConnection.Enqueue(request);

		return retv;
	}

	/// <summary>
	/// Turns group data into a scrolling panel of group rows. A null or empty list returns just a
	/// no-results message control, so callers cannot assume a panel comes back. Gap markers and
	/// duplicate positions are handled as in CreateLeaderboardControls. additionalData, when given,
	/// supplies member counts keyed by group id.
	/// </summary>
	static public UIControl CreateTopMafiaControls(DEObjectData data, bool showTrophies, string controlTemplate = "mafia_list_item", DEObjectData additionalData = null)
	{
        DataItemList<GroupSummary> list = DataItemList<GroupSummary>.FromData(data);

		if(list == null || list.count == 0) {
			UIControl c = PopupWindows.CreateMessageControl(UIText.Get("no_search_results"));
			c.MakeInfoUnique().offset = "0,-17.25%ss";
			return c;
		}

		UIControl_Container ret = UISystem.CreateControl<UIControl_Container>("central_scrolling_panel");
		// Clears the template's grid so only the rows added here appear.
		ret.FindControl<UIControl_Grid>(true).RemoveAll();


        if (showTrophies)
        {
            UIControl_Container tournamentAdvert = UISystem.CreateControl<UIControl_Container>("tournament_advert");
            ret.FindControl<UIControl_Grid>(true).Add(tournamentAdvert);

            // Sets a static ending time on the countdown handler type, which any tournament
            // countdown reads.
            UIHandler_TournamentCountdown.endingTime = data.GetDate("bigHeistEndDate");
            {
                string prizesStringDescriptor = data.GetString("bigHeistPrizes");
                int topPlayersToDividePrizesWith = data.GetInt("bigHeistTopPlayersToDividePrizesWith");
                List<DECurrencyAmount> prizes = DEShowdownArena.GetPrizesFromStringDescriptor(prizesStringDescriptor);
                UIControl_Label tournamentDescription = tournamentAdvert.FindControl<UIControl_Label>("tournament_description", true);
                // Pads the prize list with zero-gold entries, logging each addition, so indexes 0
                // to 2 below are always valid.
                while (prizes.Count < 3)
                {
                    DEDebug.LogError("prizes.Count < 3!!");
                    prizes.Add(DECurrencyAmount.Create(DECurrencyType.Gold,0,false));
                }
                tournamentDescription.text = UIText.Get("tournament_description", prizes[0].amount.ToString(),prizes[1].amount.ToString(),prizes[2].amount.ToString(),topPlayersToDividePrizesWith.ToString());
            }
        }

		// Tracks the previous row's server position to find gaps and duplicates. Starting at -1
		// means a first row at position 0 gives no gap.
		int lastPlace = -1;
		for(int i=0;i<list.count;i++) {
			GroupSummary gs = list.GetAt(i);
			UIControl_Container item = UISystem.CreateControl<UIControl_Container>(controlTemplate);

			// A jump of more than one position inserts a "..." row between spacers. Example:
			// positions 0, 1 and 2 followed by 49 gives 49 minus 2 = 47, so a marker appears
			// before the 49 row.
			if(gs.leaderboardPosition >= 0 && (gs.leaderboardPosition - lastPlace) > 1) {
				UIControl_Label sp = UISystem.CreateControl<UIControl_Label>("largeCleanText");
				sp.MakeInfoUnique();
				sp.text = "...";
				sp.info.align = "center";
				ret.FindControl<UIControl_Grid>(true).Add(UISystem.CreateControl("spacer"));
				ret.FindControl<UIControl_Grid>(true).Add(sp);
				ret.FindControl<UIControl_Grid>(true).Add(UISystem.CreateControl("spacer"));
			}

			// A row repeating the previous position is skipped, and its already created item is
			// never added.
			if(gs.leaderboardPosition >= 0 && gs.leaderboardPosition == lastPlace) {
				continue;
			}

			if(item.FindControl<UIControl_Label>("position",true) != null) {
				UIControl_Label pos = item.FindControl<UIControl_Label>("position",true);
				// A positive position is shown one-based as position plus 1, so 49 shows #50. Zero
				// or negative positions use the list index plus 1, so position 0 at index 0 shows
				// #1.
				int actualPos = gs.leaderboardPosition > 0 ? gs.leaderboardPosition+1 : i+1;
				pos.text = "#"+actualPos;
				// Longer numbers get smaller fonts. Example: #12345 is at least 10000 but below
				// 100000, so it gets 3.75%ss. Numbers below 100 keep the template size.
				if(actualPos >= 1000000) { pos.MakeInfoUnique().fontSize = "3.0%ss"; }
				else if(actualPos >= 100000) { pos.MakeInfoUnique().fontSize = "3.5%ss"; }
				else if(actualPos >= 10000) { pos.MakeInfoUnique().fontSize = "3.75%ss"; }
				else if(actualPos >= 1000) { pos.MakeInfoUnique().fontSize = "4.0%ss"; }
				else if(actualPos >= 100) { pos.MakeInfoUnique().fontSize = "4.5%ss"; }
			}

			// Updated even for negative positions, which the gap and duplicate checks above then
			// ignore.
			lastPlace = gs.leaderboardPosition;

            if (showTrophies)
            {
                item.FindControl<UIControl_Label>("totalPoints", true).text = gs.totalTrophies.ToString();
            }
            else
            {
                // Without trophies, the points label and its icon are removed from the row rather
                // than left blank.
                item.FindControl<UIControl_Label>("totalPoints", true).RemoveFromTree();
                item.FindControl<UIControl_Sprite>("pointsIcon", true).RemoveFromTree();
            }
			// Names shorter than two characters, or null names, show the no_name_set text instead.
			item.FindControl<UIControl_Label>("topText", true).text = "#FBAE17FF" + (gs.name == null || gs.name.Length < 2 ? UIText.Get("no_name_set") : gs.name);
            item.FindControl<UIControl_Label>("bottomText", true).text = UIText.Get("status_leader") + ": " + (gs.leaderName == null || gs.leaderName.Length < 2 ? UIText.Get("no_name_set") : gs.leaderName);

			DEIconDescriptor icon = gs.iconDescriptor != null ? gs.iconDescriptor : DEIconEditorNode.DefaultMafiaIcon();

			item.FindControl<UIControl_Container>("iconContainer",true).RemoveAll();
			// The player's own group gets a large icon here and a green border below.
			item.FindControl<UIControl_Container>("iconContainer",true).Add(icon.CreateIconDrawCallEx(isATown:true,large:gs.id == Game.lastKnownHomeTown.groupId,outerBorderThickness:"1%ss"));

			if (gs.id == Game.lastKnownHomeTown.groupId)
			{
				UIControl_NineSlice iconBorder = item.FindControl<UIControl_NineSlice>("icon_border", true);
				if (iconBorder != null)
				{
					iconBorder.MakeInfoUnique().SetColor(new Color(0.0f, 0.9f, 0.0f, 1.0f));
				}
			}

			item.FindControl<UIControl_Container>("pop_up_button",true).FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(() => 
			{
				PopUpMenuBuilder builder = new PopUpMenuBuilder();
				// View clears both window state flags and closes all popups before opening the
				// group view.
				builder.AddButton(UIText.Get("view"), (cw) => { UIGroupState.leaderboardWindow = false; UIGroupState.allianceWindow = false; PopupWindows.CloseAllPopUpWindows(); PopupWindow_GroupView.Display(gs.id); }, -1, true);
                builder.Display();
			}));

			UIControl_Label members = item.FindControl<UIControl_Label>("members", true);
			// Member counts appear only when additionalData is passed and the row template has a
			// members label. The count key is "groupMemberCount_" plus the group id, shown out of
			// DE.settings.maxPlayersPerGroup.
			if(members != null && additionalData != null)
			{
				members.text = additionalData.GetInt("groupMemberCount_" + gs.id) + " / " + DE.settings.maxPlayersPerGroup;
			}

			ret.FindControl<UIControl_Grid>(true).Add(item);
		}

		// add spacers at the end to ensure all items are properly visible without obstructions
		ret.FindControl<UIControl_Grid>(true).Add(UISystem.CreateControl("spacer"));
		ret.FindControl<UIControl_Grid>(true).Add(UISystem.CreateControl("spacer"));
		ret.FindControl<UIControl_Grid>(true).Add(UISystem.CreateControl("spacer"));
		ret.FindControl<UIControl_Grid>(true).Add(UISystem.CreateControl("spacer"));

		return ret;
	}

	/// <summary>
	/// Builds a scrolling panel of player rows; showdownScore chooses points and a crown icon over
	/// trophies. A null list is allowed by the loop condition. A row template that fails to create
	/// logs and stops the loop, keeping the rows built so far.
	/// </summary>
	public static UIControl CreateLeaderboardControls(DataItemList<PlayerSummary> list, bool showdownScore)
	{
		UIControl_Container ret = UISystem.CreateControl<UIControl_Container>("central_scrolling_panel");
		ret.FindControl<UIControl_Grid>(true).RemoveAll();

		int lastPlace = -1;

		for(int i=0;list != null && i<list.count;i++) {
			PlayerSummary player = list.GetAt(i);
			UIControl_Container item = UISystem.CreateControl<UIControl_Container>("topplayerlist_item");

			if(item == null) {
				DEDebug.LogError("item is null");
				break;
			}

			if(player.leaderboardPosition >= 0 && (player.leaderboardPosition - lastPlace) > 1) {
				UIControl_Label sp = UISystem.CreateControl<UIControl_Label>("largeCleanText");
				sp.MakeInfoUnique();
				sp.text = "...";
				sp.info.align = "center";
				ret.FindControl<UIControl_Grid>(true).Add(UISystem.CreateControl("spacer"));
				ret.FindControl<UIControl_Grid>(true).Add(sp);
				ret.FindControl<UIControl_Grid>(true).Add(UISystem.CreateControl("spacer"));
			}

			if(player.leaderboardPosition >= 0 && player.leaderboardPosition == lastPlace) {
				continue;
			}

			{
				UIControl_Label pos = item.FindControl<UIControl_Label>("position",true);
				// Same numbering rule as the group list: positive positions are shown plus 1,
				// otherwise the list index plus 1.
				int actualPos = player.leaderboardPosition > 0 ? player.leaderboardPosition+1 : i+1;
				pos.text = "#"+actualPos;
				// lastPlace is set here, after the gap and duplicate checks, and only for rows
				// that are drawn.
				lastPlace = player.leaderboardPosition;

				if(actualPos >= 1000000) { pos.MakeInfoUnique().fontSize = "3.0%ss"; }
				else if(actualPos >= 100000) { pos.MakeInfoUnique().fontSize = "3.5%ss"; }
				else if(actualPos >= 10000) { pos.MakeInfoUnique().fontSize = "3.75%ss"; }
				else if(actualPos >= 1000) { pos.MakeInfoUnique().fontSize = "4.0%ss"; }
				else if(actualPos >= 100) { pos.MakeInfoUnique().fontSize = "4.5%ss"; }
			}
			
            if (showdownScore)
            {
                // Showdown rows swap the points icon sprite to a crown and show totalPoints; other
                // rows show totalTrophies.
                item.FindControl<UIControl_Sprite>("pointsIcon", true).MakeInfoUnique().spriteId = "icon_crown";
                item.FindControl<UIControl_Label>("totalPoints", true).text = player.totalPoints.ToString();
            }
            else
            {
                item.FindControl<UIControl_Label>("totalPoints", true).text = player.totalTrophies.ToString();
            }
			// Unlike the group list, the fallback here is a fixed text rather than a text id.
			item.FindControl<UIControl_Label>("topText", true).text = "#FBAE17FF" + (player.playerName == null || player.playerName.Length < 2 ? "(no name set)" : player.playerName);
			item.FindControl<UIControl_Label>("topText", true).MakeInfoUnique().offset = "26.5%,8%";
			// The group name is blanked while the alliance window flag is set, or when it is
			// shorter than two characters.
			item.FindControl<UIControl_Label>("bottomText", true).text = UIGroupState.allianceWindow || player.groupName == null || player.groupName.Length < 2 ? "": player.groupName;
			item.FindControl<UIControl_Label>("bottomText", true).MakeInfoUnique().offset = "26.5%,-8%";

			DEIconDescriptor icon = player.iconDescriptor != null ? player.iconDescriptor : DEIconEditorNode.DefaultPlayerIcon();

			item.FindControl<UIControl_Container>("iconContainer",true).RemoveAll();
			item.FindControl<UIControl_Container>("iconContainer",true).Add(icon.CreateIconDrawCallEx (isATown:true, large:true, outerBorderThickness:"1%ss"));

			item.FindControl<UIControl_Button>("pop_up_button",true).AddHandler(new UIButtonClickHandler_Delegate(() => 
			{
				PopUpMenuBuilder.DisplayPlayerOptionsPopUp(player.playerName, player.id, player.groupId);
			}));

			// Compares the player id with the home town's worldId to give that row a green icon
			// border.
			if (player.id == Game.lastKnownHomeTown.worldId)
			{
				item.FindControl<UIControl_NineSlice>("icon_border", true).MakeInfoUnique().SetColor(new Color(0.0f, 0.9f, 0.0f, 1.0f));
			}

			ret.FindControl<UIControl_Grid>(true).Add(item, false);
		}

		// add spacers at the end to ensure all items are properly visible without obstructions
		ret.FindControl<UIControl_Grid>(true).Add(UISystem.CreateControl("spacer"), false);
		ret.FindControl<UIControl_Grid>(true).Add(UISystem.CreateControl("spacer"), false);
		ret.FindControl<UIControl_Grid>(true).Add(UISystem.CreateControl("spacer"), false);
		ret.FindControl<UIControl_Grid>(true).Add(UISystem.CreateControl("spacer"), false);

        // The no-results message is added to the panel itself, after the spacers, and only for
        // non-showdown lists; an empty showdown list shows just the spacers.
        if (!showdownScore)
        {
            if (list == null || list.count == 0)
            {
                UIControl c = PopupWindows.CreateMessageControl(UIText.Get("no_search_results"));
                c.MakeInfoUnique().offset = "0,-17.25%ss";
                c.info.align = "center";
                c.info.textAlign = "center";
                ret.Add(c);
            }
        }

		return ret;
	}
	
	/// <summary>
	/// Builds the global tab. It stores its container in the shared field and requests
	/// "top_players_1". The reply fills whatever container the field holds when it arrives. A reply
	/// that cannot be turned into a list logs an error and leaves the loading message in place.
	/// </summary>
	static private UIControl_Container GlobalTabDelegate()
	{
		lastLeaderboardTab = LeaderboardTab.Global;
		UIControl_Container container = UISystem.CreateControl<UIControl_Container>("empty_container");
		AddLoadingMessage(container);
		LeaderboardRequestCallback_cont = container;

		DEServerRequest request = new DEServerRequest();
        request.SetString("action", "top_players_1");
		request.SetResponseCallback((responseData) => {
            DataItemList<PlayerSummary> list = DataItemList<PlayerSummary>.FromData(responseData);
            if (list == null) {
                DEDebug.LogError("Unable to convert leaderboard");
                return;
            }
            LeaderboardRequestCallback(list, responseData);
        });
		Game.serverConnection.Enqueue(request);
		return container;
	}
	
	/// <summary>
	/// Builds the local tab the same way as the global tab but requests "local_leaderboard". It
	/// shares the same container field.
	/// </summary>
	static private UIControl_Container LocalTabDelegate()
	{
		lastLeaderboardTab = LeaderboardTab.Local;
		UIControl_Container container = UISystem.CreateControl<UIControl_Container>("empty_container");
		AddLoadingMessage(container);
		LeaderboardRequestCallback_cont = container;

		DEServerRequest request = new DEServerRequest();
        request.SetString("action", "local_leaderboard");
        request.SetResponseCallback((responseData) =>
        {
            DataItemList<PlayerSummary> list = DataItemList<PlayerSummary>.FromData(responseData);
            if (list == null) {
                DEDebug.LogError("Unable to convert leaderboard");
                return;
            }
            LeaderboardRequestCallback(list, responseData);
        });
		Game.serverConnection.Enqueue(request);
		return container;
	}

    /// <summary>
    /// Replaces the stored container's contents with a player list showing trophies. It is used by
    /// both the global and local tab replies.
    /// </summary>
    static void LeaderboardRequestCallback(DataItemList<PlayerSummary> leadeboard, DEObjectData responseData)
    {
		if(LeaderboardRequestCallback_cont == null) {
			DEDebug.LogError("LeaderboardRequestCallback_cont == null");
		}
        LeaderboardRequestCallback_cont.RemoveAll();

		UIControl created = PopupWindow_Leaderboards.CreateLeaderboardControls(leadeboard,false);

        LeaderboardRequestCallback_cont.Add(created);
    }

	/// <summary>
	/// Shared target for global and local replies; each of those two tab delegates overwrites it
	/// when building its content.
	/// </summary>
	static private UIControl_Container LeaderboardRequestCallback_cont;
}
