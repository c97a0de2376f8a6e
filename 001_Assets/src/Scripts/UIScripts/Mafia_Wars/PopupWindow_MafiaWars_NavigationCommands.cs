using System.Collections.Generic;
using Priralin;

/// <summary>
/// Contains classes derived from MWNavigationCommand for displaying specific screens.
/// </summary>

/// <summary>
/// Navigation command that requests war information, and displays the mafia of a group of players.
/// </summary>
public class MWNavigationCommand_ShowMafia : MWNavigationCommand
{
	/// <summary>
	/// The ID of the war to look up.
	/// </summary>
	public int warId;

	/// <summary>
	/// The conceptual `mafia` to look up (a group of players).
	/// </summary>
	public int groupId;

	/// <summary>
	/// The name of the button to highlight when executing this command.
	/// </summary>
	protected string highlightedButton = "overview_button";

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="warId">The war this mafia belongs to.</param>
	/// <param name="groupId">The ID of the group we want to display.</param>
	public MWNavigationCommand_ShowMafia(int warId, int groupId)
	{
		this.warId = warId;
		this.groupId = groupId;
	}

	/// <summary>
	/// Create a base request for a mafia looking up request.
	/// </summary>
	/// <returns></returns>
	public virtual DEServerRequest CreateRequest()
	{
		// Subclasses may replace this request; ShowYourMafia sends only the war ID, so its groupId
		// of -1 is never sent.
		DEServerRequest serverRequest = new DEServerRequest();
		serverRequest.SetString("action", "mafia_wars_mafiadata");
		serverRequest.SetInt("warId", warId);
		serverRequest.SetInt("groupId", groupId);
		
		return serverRequest;
	}

	/// <summary>
	/// Executes this command.
	/// </summary>
	/// <param name="popUp">The pop up to perform the command on.</param>
	/// <returns>The request this command created; <code>null</code> if no request was necessary.</returns>
	public override DEServerRequest Execute(UIControl_Container popUp)
	{
		// The pop up is reset and the button highlighted right away; the content is filled in only
		// when the response callback runs.
		ResetPopUp(warId, popUp);
		UIHandler_MafiaWarsButtonColor.SetSelected(popUp, highlightedButton);
		
		DEServerRequest serverRequest = CreateRequest();
		
		serverRequest.SetResponseCallback(delegate(DEObjectData responseData)
		{
			AddStatusInfo(popUp, responseData);
			UIControl_Container mafiaHeader = AddMafiaHeader(popUp, responseData);
			
			// With no header, the player rows are skipped too, but the join bar and realign still
			// run.
			if (mafiaHeader != null)
			{
				// One updater is attached to the header and shared with every player row built
				// below.
				UIHandler_LiveBattleIconUpdater iconUpdater = new UIHandler_LiveBattleIconUpdater();
				mafiaHeader.AddHandler(iconUpdater);
				AddMafiaToGrid(popUp, responseData, iconUpdater);
			}
			
			AddJoinMafiaBarIfNecessary(popUp);
			// Layout is realigned once, after every control for this response has been added.
			popUp.Realign();
		});

		return serverRequest;
	}

	/// <summary>
	/// Constructs a header control which represents the mafia and adds it to the grid.
	/// </summary>
	protected static UIControl_Container AddMafiaHeader(UIControl_Container popUp, DEObjectData responseData)
	{
		DEMafiaWar war = DEMafiaWar.FromData(responseData.GetData("war"));
		DEMafiaWarMafia mafia = DEMafiaWarMafia.FromData(responseData.GetData("mafia"));

		// Without a war or a mafia no header is built, and the caller then skips the player list.
		if (mafia == null || war == null)
		{
			return null;
		}

		// The mafia's league must exist in this war, or no header is built either.
		DEMafiaWarLeague league = war.GetLeagueById(mafia.leagueId);
		
		if (league == null)
		{
			return null;
		}

		UIControl_Container header = UISystem.CreateControl<UIControl_Container>("mafiaWars_MafiaView_MafiaHeader");
		// The ranking is zero-based, so a ranking of 0 is shown as "#1".
		header.FindControl<UIControl_Label>("ranking", true).text = "#" + (mafia.ranking + 1).ToString();
		header.FindControl<UIControl_Label>("mafia_name", true).text = mafia.name;
		AddMafiaIcon(header.FindControl<UIControl_Container>("iconContainer", true), mafia);
		header.FindControl<UIControl_Sprite>("league_icon", true).MakeInfoUnique().spriteId = league.iconName;
		header.FindControl<UIControl_Label>("league_name", true).text = UIText.Get(league.nameTextId);
		header.FindControl<UIControl_Label>("league_required_power", true).text = UIText.Get("mafia_power", league.requiredPower.ToString());

		popUp.FindControl<UIControl_Grid>(true).Add(header);

		return header;
	}

	/// <summary>
	/// Adds all players in the mafia to the grid.
	/// </summary>
	protected static void AddMafiaToGrid(UIControl_Container popUp, DEObjectData responseData, UIHandler_LiveBattleIconUpdater updater)
	{
		// The loop stops at the first missing "player_i" key or the first entry that fails to
		// parse, so entries must run without gaps from player_0; anything after a gap is never
		// shown.
		for (int i = 0; responseData.ContainsKey("player_" + i); i++)
		{
			DEMafiaWarPlayer player = DEMafiaWarPlayer.FromData(responseData.GetData("player_" + i));

			if (player == null)
			{
				break;
			}

			// Positions are one-based, so player_0 is labelled "#1".
			AddPlayerControl(popUp, player, i + 1, responseData, updater);
		}
	}

	/// <summary>
	/// Adds a player to the grid.
	/// </summary>
	protected static void AddPlayerControl(UIControl_Container popUp, DEMafiaWarPlayer player, int position, DEObjectData responseData, UIHandler_LiveBattleIconUpdater updater)
	{
		// Highlight the row if it is your character.
		bool highlight = (player.gameStateId == Game.lastKnownHomeTown.worldId);
		UIControl_Container container = UISystem.CreateControl<UIControl_Container>(highlight ? "mafiaWars_MafiaPlayer_Highlighted" : "mafiaWars_MafiaPlayer");
		// A position of zero or less leaves the label empty.
		container.FindControl<UIControl_Label>("position", true).text = (position > 0) ? ("#" + position) : string.Empty;
		ConfigureBasicPlayerControl(container, player, responseData, updater, null);
		popUp.FindControl<UIControl_Grid>(true).Add(container);
		container.FindControl<UIControl_Button>("playerInfoButton", true).AddHandler(null,
		                                                                             delegate(UIControl cw)
		{
			// The display name is looked up by the player's game state ID, not by the row index.
			PopUpMenuBuilder playerOptions = PopUpMenuBuilder.CreateBuilderWithPlayerOptions(
				responseData.GetString("playername_" + player.gameStateId), player.gameStateId, -1, true, true);
			
			if (playerOptions != null)
			{
				// Display the menu just above the button.
				playerOptions.Display(20, RenderZOffsets.POP_UP_MENUS);
			}
		});
	}
}

/// <summary>
/// Navigation command that requests war information, and displays the league this player is in to the user.
/// </summary>
public class MWNavigationCommand_ShowWarOverview : MWNavigationCommand
{
	/// <summary>
	/// The ID of the war to look up league data for.
	/// </summary>
	public int warId;

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="warId">The war to get data about.</param>
	public MWNavigationCommand_ShowWarOverview(int warId)
	{
		this.warId = warId;
	}

	/// <summary>
	/// Executes this command.
	/// </summary>
	/// <param name="popUp">The pop up to perform the command on.</param>
	/// <returns>The request this command created; <code>null</code> if no request was necessary.</returns>
	public override DEServerRequest Execute(UIControl_Container popUp)
	{
		ResetPopUp(warId, popUp);
		UIHandler_MafiaWarsButtonColor.SetSelected(popUp, "overview_button");
		
		DEServerRequest serverRequest = new DEServerRequest();
		serverRequest.SetString("action", "mafia_wars_overview");
		serverRequest.SetInt("warId", warId);
		
		serverRequest.SetResponseCallback(delegate(DEObjectData responseData)
		{
			AddStatusInfo(popUp, responseData);
			DEMafiaWar war = DEMafiaWar.FromData(responseData.GetData("war"));
			
			if (war == null)
			{
				// Realign before the early return, so the status info added above still gets laid
				// out.
				popUp.Realign();
				return;
			}
			
			AddRecentMatches(popUp, responseData, war.id);
			AddSpacer(popUp);
			
			// Leagues are listed from the highest required power down.
			List<DEMafiaWarLeague> leaguesSortedByRequiredPower = war.GetLeaguesOrderedByRequiredPowerDesc();

			// Construct controls for each league.
			for (int leagueIndex = 0; leaguesSortedByRequiredPower != null && leagueIndex < leaguesSortedByRequiredPower.Count; ++leagueIndex)
			{
				DEMafiaWarLeague league = leaguesSortedByRequiredPower[leagueIndex];
				UIControl_Container leagueHeader = UISystem.CreateControl<UIControl_Container>("mafiaWars_LeagueHeader");
				leagueHeader.FindControl<UIControl_Sprite>("icon_left", true).MakeInfoUnique().spriteId = league.iconName;
				leagueHeader.FindControl<UIControl_Sprite>("icon_right", true).MakeInfoUnique().spriteId = league.iconName;
				leagueHeader.FindControl<UIControl_Label>("league_name", true).text = UIText.Get(league.nameTextId);
				leagueHeader.FindControl<UIControl_Label>("league_required_power", true).text = UIText.Get("mafia_power", league.requiredPower.ToString());
				leagueHeader.FindControl<UIControl_Button>(true).AddHandler(
					null, 
                    delegate(UIControl c)
					{
						// The league is declared inside the loop body, so each header's handler
						// opens its own league, not the last one in the loop.
						PopupWindow_MafiaWars.PushCommand_ShowLeague(war.id, league.id);
					});

				popUp.FindControl<UIControl_Grid>(true).Add(leagueHeader);
				AddLeagueToGrid(league, popUp, responseData);
				
				// Spacers go only between leagues, never after the last one.
				if (leagueIndex < leaguesSortedByRequiredPower.Count - 1)
				{
					AddSpacer(popUp); // Add a space between leagues.
				}
			}
			
			// Add button for rules.
			UIControl_Container rulesButton = UISystem.CreateControl<UIControl_Container>("mafiaWarsButtonLarge");
			rulesButton.MakeInfoUnique().size = "100%,12.5%ss"; // Fill the whole grid cell.
			rulesButton.SetTextIdInChildLabels("the_rules");
			rulesButton.FindControl<UIControl_Button>(true).AddHandler(null,
			 	delegate(UIControl cw)
			 	{
					UIControl_Container rulesTable = UISystem.CreateControl<UIControl_Container>("mw_rulespane");
					UIControl_Grid grid = rulesTable.FindControl<UIControl_Grid>(true);
					(grid.CreateAndAddControl("mw_rule_number", true) as UIControl_Container).SetTextInChildLabels("1.  ");
                    (grid.CreateAndAddControl("mw_rule", true) as UIControl_Container).SetTextInChildLabels(UIText.Get("mw_rule_0"));

                    (grid.CreateAndAddControl("mw_rule_number", true) as UIControl_Container).SetTextInChildLabels("2.  ");
                    (grid.CreateAndAddControl("mw_rule", true) as UIControl_Container).SetTextInChildLabels(UIText.Get("mw_rule_1", DE.settings.mafiaWars_maxVictoryPoints.ToString()));

                    (grid.CreateAndAddControl("mw_rule_number", true) as UIControl_Container).SetTextInChildLabels("3.  ");
                    (grid.CreateAndAddControl("mw_rule", true) as UIControl_Container).SetTextInChildLabels(UIText.Get("mw_rule_2", DE.settings.mafiaWars_maxDefensePoints.ToString()));

                    // The rules pane is passed as the content of a confirm pop up with a single
                    // okay button.
                    PopupWindows.DisplayConfirmPopUp(UIText.Get("the_rules"), string.Empty, null, 85, 85, "okay_exclamation", null, true, true, null, rulesTable);
			 	});
			popUp.FindControl<UIControl_Grid>(true).Add(rulesButton);

            popUp.Realign();
		});

		return serverRequest;
	}
}

/// <summary>
/// Navigation command that requests your war information, and displays the league you are in to the user.
/// </summary>
public class MWNavigationCommand_ShowYourLeague : MWNavigationCommand_ShowLeague
{
	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="warId">The war to get data about.</param>
	public MWNavigationCommand_ShowYourLeague(int warId) : base(warId, -1)
	{
		// The request below sends only the war ID, so the -1 passed to the base is not part of it.
		highlightedButton = "your_league_button";
	}

	/// <summary>
	/// Create a base request for a league looking up request.
	/// </summary>
	/// <returns></returns>
	protected override DEServerRequest CreateRequest()
	{
		DEServerRequest serverRequest = new DEServerRequest();
		serverRequest.SetString("action", "mafia_wars_yourleague");
		serverRequest.SetInt("warId", warId);
		return serverRequest;
	}
}

/// <summary>
/// Navigation command that requests your war information, and displays the mafia you are in to the user.
/// </summary>
public class MWNavigationCommand_ShowYourMafia : MWNavigationCommand_ShowMafia
{
	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="warId">The war to get data about.</param>
	public MWNavigationCommand_ShowYourMafia(int warId) : base(warId, -1)
	{
		// As with the base class request, groupId stays -1 and the request below never sends it.
		highlightedButton = "your_mafia_button";
	}

	/// <summary>
	/// Create a base request for a mafia looking up request.
	/// </summary>
	/// <returns></returns>
	public override DEServerRequest CreateRequest()
	{
		DEServerRequest serverRequest = new DEServerRequest();
		serverRequest.SetString("action", "mafia_wars_yourmafia");
		serverRequest.SetInt("warId", warId);
		return serverRequest;
	}
}

/// <summary>
/// Navigation command that requests your war information, and displays the raids you can perform.
/// </summary>
public class MWNavigationCommand_ShowYourRaids : MWNavigationCommand
{
	/// <summary>
	/// The war this command should displays YOUR raids of.
	/// </summary>
	public int warId;

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="warId">The war to display in the pop up window.</param>
	public MWNavigationCommand_ShowYourRaids(int warId)
	{
		this.warId = warId;
	}

	/// <summary>
	/// Executes this command.
	/// </summary>
	/// <param name="popUp">The pop up to perform this command on.</param>
	/// <returns>Returns <code>null</code> if nothing needs to be sent to the server.</returns>
	public override DEServerRequest Execute(UIControl_Container popUp)
	{
		ResetPopUp(warId, popUp);
		UIHandler_MafiaWarsButtonColor.SetSelected(popUp, "you_button");
		DEServerRequest result = new DEServerRequest();
		result.SetString("action", "mafia_wars_yourraids");
		result.SetInt("warId", warId);
		result.SetResponseCallback(
			delegate(DEObjectData responseData)
			{
				AddStatusInfo(popUp, responseData);
				DEMafiaWar currentWar = DEMafiaWar.FromData(responseData.GetData("currentWar"));
				// The player's own entry comes under "self_0", not under the "player_" keys used
				// for mafia lists.
				DEMafiaWarPlayer player = DEMafiaWarPlayer.FromData(responseData.GetData("self_0"));
				
				if (player != null)
				{
					UIHandler_LiveBattleIconUpdater iconUpdater = new UIHandler_LiveBattleIconUpdater();
					UIControl_Container playerStatus = AddPlayersRaidSummaryControl(currentWar, popUp, player, responseData, iconUpdater);

					if (playerStatus != null)
					{
						playerStatus.AddHandler(iconUpdater);
					}
				}

				AddJoinMafiaBarIfNecessary(popUp);
				popUp.Realign();
			});
		return result;
	}

	/// <summary>
	/// Add the control to popUp that summarizes the player.
	/// </summary>
	private static UIControl_Container AddPlayersRaidSummaryControl(DEMafiaWar currentWar, UIControl_Container popUp, DEMafiaWarPlayer player, DEObjectData responseData, UIHandler_LiveBattleIconUpdater updater)
	{
		popUp.FindControl<UIControl_Grid>(true).Add(UISystem.CreateControl("mafiaWars_MafiaPlayer_RaidStatus_Header"));
		UIControl_Container result = UISystem.CreateControl<UIControl_Container>("mafiaWars_MafiaPlayer_RaidStatus");
		result.FindControl<UIControl_Label>("position", true).text = string.Empty;
		
		DEMafiaWarMatch nextMatch = null;
		
		// The next match is the first listed outgoing match that parses and is not done, so the
		// order of outgoingMatches decides which raid comes next.
		for (int i = 0; player.outgoingMatches != null && i < player.outgoingMatches.Count; i++)
		{
			DEMafiaWarMatch match = DEMafiaWarMatch.FromData(responseData.GetData("match_" + player.outgoingMatches[i]));
			
			if (match != null && !match.IsDone())
			{
				nextMatch = match;
				break;
			}
		}
		
		ConfigureBasicPlayerControl(result, player, responseData, updater, nextMatch);
		// This row shows the player themselves, so the player info button is removed.
		result.FindControl<UIControl_Container>("playerInfoButton", true).RemoveFromTree();
		popUp.FindControl<UIControl_Grid>(true).Add(result);
		
		if (!currentWar.clearedToStart || !currentWar.isInProgress || nextMatch == null || !nextMatch.IsUnlocked(currentWar))
		{
			string text = null;
			
			// Messages are checked in order: matches not yet created, war over, all raids done,
			// then next raid still locked.
			if (!currentWar.clearedToStart)
			{
				text = UIText.Get("wait_while_matches_are_created");
			}
			else if (!currentWar.isInProgress)
			{
				text = UIText.Get("mafia_wars_war_is_over");
			}
			else if (nextMatch == null)
			{
				text = UIText.Get("mafia_wars_you_have_completed_all_raids");
			}
			else
			{
				// Rounds are zero-based, so round 0 is shown as round 1.
				text = UIText.Get("mafia_wars_you_next_raid_unlocks_in_round", (nextMatch.round + 1).ToString());
			}

			result.FindControl<UIControl_Label>("label_playermessage", true).text = text;
		}
		else
		{
			UIControl_Container nextRaidButton = popUp.FindControl<UIControl_Grid>(true).Add(UISystem.CreateControl<UIControl_Container>("mafiaWarsButtonLarge"));
			nextRaidButton.MakeInfoUnique().size = "100%,12.5%ss"; // Fill the whole grid cell.
			nextRaidButton.SetTextIdInChildLabels("mafia_wars_do_next_raid");
			nextRaidButton.FindControl<UIControl_Button>(true).AddHandler(null, delegate(UIControl cw)
			{
				// The war state is checked again when the button is clicked; if the war is no
				// longer in progress, the button is disabled instead of starting the match.
				if (currentWar.isInProgress)
				{
					GameScreen_Town_Battle_Attack.StartMafiaWarsMatch(currentWar.id, nextMatch.matchId);
				}
				else
				{
					nextRaidButton.FindControl<UIControl_Button>(true).enabled = false;
				}
			});
			popUp.FindControl<UIControl_Grid>(true).Add(nextRaidButton);
		}
		
		return result;
	}
}
