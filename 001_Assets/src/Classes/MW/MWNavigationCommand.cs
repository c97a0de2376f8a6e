/*
 * Builds the contents of the Mafia Wars pop-up from a server response, an object keyed by strings
 * such as "match_<id>", "playername_<id>" and "playericon_<id>". Subclasses override Execute to
 * clear the pop-up, build a request and, in its response callback, call the static helpers here to
 * append rows to the pop-up's grid before realigning it. Match grids page through a player's match
 * list five at a time, and each arrow click rebuilds its grid in place. Status lines are handed to
 * the pop-up's news handler as text functions rather than fixed strings, and the recent-matches
 * block polls the server on its own timer.
 */
using System;
using System.Collections.Generic;
using Priralin;
using UnityEngine;

public class MWNavigationCommand
{
    /// <summary>
    /// Default command that builds nothing and yields no request; each concrete command overrides
    /// this to fill the pop-up and return the request whose callback does the building.
    /// </summary>
    public virtual DEServerRequest Execute(UIControl_Container popUp)
    {
        return null;
    }

    /// <summary>
    /// Empties the pop-up's main grid and realigns it, so each command starts from a blank list
    /// before its response arrives.
    /// </summary>
    public static void ResetPopUp(int warId, UIControl_Container popUp)
    {
        popUp.FindControl<UIControl_Grid>(true).RemoveAll();
        popUp.Realign();
    }
    
    /// <summary>
    /// Fills one player card: the name and icon are looked up by the player's gameStateId, and the
    /// default player icon is used when the response has no icon data for it. It then builds two
    /// paged match grids, outgoing matches in "uppergrid" and incoming in "lowergrid", both
    /// starting at the automatic position.
    /// </summary>
    protected static void ConfigureBasicPlayerControl(UIControl_Container playerControl, DEMafiaWarPlayer player, 
        DEObjectData responseData, UIHandler_LiveBattleIconUpdater updater, DEMafiaWarMatch matchToHighlight)
    {
        // Player name
        playerControl.FindControl<UIControl_Label>("player_name", true).text = responseData.GetString("playername_" + player.gameStateId);
        
        // Score
        playerControl.FindControl<UIControl_Label>("score", true).text = player.score.ToString();
        
        // Edited player icon
        playerControl.FindControl<UIControl_Container>("iconContainer", true).RemoveAll();
        var iconDescriptor = DEIconEditorNode.DefaultPlayerIcon();
        if (responseData.GetData("playericon_" + player.gameStateId) != null)
        {
            iconDescriptor = DEIconDescriptor.FromData(responseData.GetData("playericon_" + player.gameStateId));
        }
        // The icon container was emptied above, so only this one icon is left in it.
        playerControl.FindControl<UIControl_Container>("iconContainer", true).Add(iconDescriptor.CreateIconDrawCallEx(), true);
        
        // Grid for outgoing matches
        SetupMatchGrid(
            playerControl.FindControl<UIControl_Grid>("uppergrid", true), 
            player.outgoingMatches, responseData, false, updater, -1, true, matchToHighlight);
        
        // Grid for incoming matches
        SetupMatchGrid(
            playerControl.FindControl<UIControl_Grid>("lowergrid", true), 
            player.incomingMatches, responseData, true, updater, -1, true, matchToHighlight);
    }

    /// <summary>
    /// Rebuilds one paged row of match cells: a left slot, up to five matches starting at
    /// startIndex, and a right slot. A negative startIndex picks the page automatically. Each arrow
    /// click calls this again with the index shifted by one and firstSetup false.
    /// </summary>
    protected static void SetupMatchGrid(UIControl_Grid grid, List<int> matchList, DEObjectData responseData, bool incoming, UIHandler_LiveBattleIconUpdater updater, int startIndex = -1, bool firstSetup = true, DEMafiaWarMatch matchToHighlight = null)
    {
        // Number of match cells shown per page.
        int stepSize = 5;
        
        // Every call rebuilds the whole row, so the arrow handlers can call this method again
        // without leaving old cells behind.
        grid.RemoveAll();

        if (startIndex < 0)
        {
            // Counts the leading matches that are done and stops at the first unfinished one, so
            // the value is the index of that match, or the list length if every match is done.
            int firstUnfinishedMatch = 0;
            for (int i = 0; i < matchList.Count; i++)
            {
                var match = DEMafiaWarMatch.FromData(responseData.GetData("match_" + matchList[i]));
                if (match.IsDone())
                {
                    ++firstUnfinishedMatch;
                }
                else
                {
                    break;
                }
            }

            // Slides the page so the first unfinished match sits in the last visible cell. With 7
            // done matches first, startIndex becomes 7 - 5 + 1 = 3 and indices 3 to 7 are shown.
            // With 8 matches all done, it becomes 4, and only 4 cells are shown.
            if (firstUnfinishedMatch >= stepSize)
            {
                startIndex = firstUnfinishedMatch - stepSize + 1;
            }
            
            // With fewer than five done matches the page starts at the beginning.
            if (startIndex < 0)
            {
                startIndex = 0;
            }
        }
        
        // Left arrow
        if (matchList.Count > stepSize)
        {
            // The left arrow needs more than one page of matches and a window that is not already
            // at the start. In every other case a placeholder fills the slot, so the match cells
            // stay in the same grid positions.
            if (startIndex > 0)
            {
                var leftArrow = UISystem.CreateControl<UIControl_Container>("mafiaWars_MatchArrow_Left");
                // The handler captures this call's startIndex, so each click moves exactly one
                // match back from the page currently shown.
                leftArrow.FindControl<UIControl_Button>(true).AddHandler(null, (UIControl cw) =>
                {
                    if (startIndex - 1 >= 0)
                    {
                        SetupMatchGrid(grid, matchList, responseData, incoming, updater, startIndex-1, false, matchToHighlight);
                    }
                });
                grid.Add(leftArrow, true);
            }
            else
            {
                grid.Add(UISystem.CreateControl("mafiaWars_MatchArrow_Placeholder"), true);
            }
        }
        else
        {
            grid.Add(UISystem.CreateControl("mafiaWars_MatchArrow_Placeholder"), true);
        }
        
        // Match Containers
        int index = startIndex;
        // Shows at most five matches and stops early at the end of the list. Afterwards index
        // points one past the last match shown.
        for (int i = 0; matchList != null && index < matchList.Count && i < stepSize; ++index, ++i)
        {
            var match = DEMafiaWarMatch.FromData(responseData.GetData("match_" + matchList[index]));

            var matchContainer = CreateMatchControl(match, incoming, responseData);
            
            // Only unfinished matches are registered with the live updater, together with their
            // freshly built cell.
            if (!match.IsDone())
            {
                updater.AddMatch(match, matchContainer);
            }
            
            grid.Add(matchContainer, true);

            // The match is compared by matchId, not by reference, because each card's match is
            // parsed anew from the response.
            if (matchToHighlight != null && match.matchId == matchToHighlight.matchId)
            {
                // Play animation
                matchContainer.Add(UISystem.CreateControl("mafiaWars_Match_TargetAnimation"), true);
            }
        }
        
        // Right arrow
        if (index < matchList.Count)
        {
            // A right arrow appears only if matches remain past the window; its click moves the
            // page forward by one.
            var rightArrow = UISystem.CreateControl<UIControl_Container>("mafiaWars_MatchArrow_Right");
            rightArrow.FindControl<UIControl_Button>(true).AddHandler(null, (UIControl cw) =>
            {
                SetupMatchGrid(grid, matchList, responseData, incoming, updater, startIndex+1, false, matchToHighlight);
            });
            grid.Add(rightArrow, true);
        }
        else
        {
            grid.Add(UISystem.CreateControl("mafiaWars_MatchArrow_Placeholder"), true);
        }
        
        grid.Realign();

        // Rebuilds triggered by an arrow click also call Update on the grid after realigning. The
        // first build only realigns.
        if (!firstSetup)
        {
            grid.Update();
        }
    }

    /// <summary>
    /// Builds one match cell, seen from the card owner's side. For incoming matches the owner is
    /// the defender, so it shows the defender score and the attacker's icon. Outgoing matches show
    /// the attacker score and the target's icon.
    /// </summary>
    protected static UIControl_Container CreateMatchControl(DEMafiaWarMatch match, bool incoming, DEObjectData responseData)
    {
        var matchContainer = UISystem.CreateControl<UIControl_Container>("mafiaWars_Match");
        // Gives the cell a unique id that contains the match id.
        matchContainer.MakeInfoUnique().id = "match_container_" + match.matchId;

        if (match.IsDone())
        {
            // Score
            var score = incoming ? match.DefenderScore() : match.AttackerScore();
            // The score is divided by the maximum for the owner's role, so the ratio picks the
            // label colour; unfinished matches get an empty label instead.
            float maxScore = incoming ? DE.settings.mafiaWars_maxDefensePoints : DE.settings.mafiaWars_maxVictoryPoints;
            matchContainer.FindControl<UIControl_Label>(true).text = score.ToString();
            matchContainer.FindControl<UIControl_Label>(true).MakeInfoUnique().SetColor(GetScoreColor(score / maxScore));
        }
        else
        {
            matchContainer.FindControl<UIControl_Label>(true).text = String.Empty;
        }
        
        // Player Icon
        var iconDescriptor = DEIconEditorNode.DefaultPlayerIcon();
        // The icon is the opponent's: the attacker on incoming matches, the target on outgoing
        // ones.
        int playerId = incoming ? match.attackerId : match.targetId;
        var playerIconData = responseData.GetData("playericon_" + playerId);
        if (playerIconData != null)
        {
            iconDescriptor = DEIconDescriptor.FromData(playerIconData);
        }

        var iconDrawCall = iconDescriptor.CreateIconDrawCallEx();
        if (iconDrawCall != null)
        {
            // Finished matches get a 65%-opaque black flat overlay inside the icon draw call,
            // dimming the icon.
            if (match.IsDone())
            {
                var staticSlices = new UIControl_NineSlice();
                staticSlices.SetInfo(new UIControlInfo());
                
                // Background
                staticSlices.info.spriteId = "flat_white";
                staticSlices.info.SetColor(new Color(0, 0, 0, 0.65f));
                staticSlices.info.borderSize = "0";
                
                iconDrawCall.FindControl<UIControl_DrawCall>(true).Add(staticSlices, true);
            }
            
            // The icon replaces the cell's own nine-slice background. This is skipped when no draw
            // call is produced, so the background is kept.
            matchContainer.FindControl<UIControl_NineSlice>(true).RemoveFromTree();
            matchContainer.Add(iconDrawCall, true);
        }
        
        // Clicking opens the player-options menu for the opponent. A "view raid" entry is added
        // only when the match has a battle id above zero.
        matchContainer.FindControl<UIControl_Button>(true).AddHandler(null, cw =>
        {
            int clickedPlayerId = incoming ? match.attackerId : match.targetId;
            string playerName = responseData.GetString("playername_" + clickedPlayerId);
            var builder = PopUpMenuBuilder.CreateBuilderWithPlayerOptions(playerName, clickedPlayerId, -1, true, true);
            if (builder != null)
            {
                if (match.battleId > 0)
                {
                    builder.AddButton(UIText.Get("view_raid"), c =>
                    {
                        GameScreen_Town_Battle_Replay.GoTo(match.battleId);
                    }, 1, true);
                }
                builder.Display();
            }
        });
        
        return matchContainer;
    }

    /// <summary>
    /// Maps a 0..1 ratio to red, then yellow, then green, with the input clamped first. For
    /// example, 0.25 becomes 0.5 of the way from red to yellow, (1, 0.6, 0.2), and 0.75 becomes 0.5
    /// of the way from yellow to green, (0.6, 1, 0.2).
    /// </summary>
    protected static Color GetScoreColor(float interpAmount)
    {
        interpAmount = DEMath.Clamp01(interpAmount);
        var id = new Color(0.2f, 1.0f, 0.2f, 1); //Green
        var ie = new Color(1f, 1.0f, 0.2f, 1); // Yellow
        var en = new Color(1f, 0.2f, 0.2f, 1); // Red
        
        if (interpAmount < 0.5f)
        {
            interpAmount *= 2f;
            return en + (ie - en) * interpAmount;
        }
        
        interpAmount = (interpAmount - 0.5f) * 2f;
        return ie + (id - ie) * interpAmount;
    }
    
    /// <summary>
    /// Adds one row per mafia stored under "league_&lt;leagueId&gt;_&lt;j&gt;", reading j = 0, 1, 2
    /// … until a key is missing or its data does not parse.
    /// </summary>
    protected static void AddLeagueToGrid(DEMafiaWarLeague league, UIControl_Container popUp, DEObjectData responseData)
    {
        int lastRanking = -1;
        for (int j = 0; responseData.ContainsKey("league_" + league.id + "_" + j); j++)
        {
            var mafiaData = DEMafiaWarMafia.FromData(responseData.GetData("league_" + league.id + "_" + j));
            if (mafiaData == null)
            {
                break;
            }

            // Rankings appear to be zero-based, since the label shows ranking+1. An ellipse row
            // marks any gap: lastRanking starts at -1, so a list whose first ranking is 0 gets no
            // leading ellipse, while one starting at ranking 3 does.
            if (mafiaData.ranking - 1 != lastRanking)
            {
                popUp.FindControl<UIControl_Grid>(true).Add(
                    UISystem.CreateControl("mafiaWars_Ellipse"), true);
            }
            lastRanking = mafiaData.ranking;

            // The row of the player's own mafia, matched by group id against the home town, uses
            // the highlighted template.
            var mafiaItem = UISystem.CreateControl<UIControl_Container>(mafiaData.groupId == Game.lastKnownHomeTown.groupId ? 
                "mafiaWars_MafiaItem_Highlighted" : "mafiaWars_MafiaItem");

            mafiaItem.FindControl<UIControl_Label>("position", true).text = 
                "#" + (mafiaData.ranking+1);
            mafiaItem.FindControl<UIControl_Label>("mafia_name", true).text = 
                mafiaData.name;
            AddMafiaIcon(mafiaItem.FindControl<UIControl_Container>("iconContainer", true), mafiaData);
            mafiaItem.FindControl<UIControl_Label>("raids", true).text = 
                UIText.Get("mafia_wars_a_out_of_b_raids", mafiaData.raidsDone.ToString(), mafiaData.totalRaids.ToString());
            mafiaItem.FindControl<UIControl_Label>("score", true).text = 
                mafiaData.score.ToString();

            popUp.FindControl<UIControl_Grid>(true).Add(mafiaItem, true);

            // Clicking a row pushes the command that shows that mafia within its war.
            mafiaItem.FindControl<UIControl_Button>(true).
                AddHandler(null, cw => PopupWindow_MafiaWars.PushCommand_ShowMafia(mafiaData.warId, mafiaData.groupId));
        }
    }

    /// <summary>
    /// Replaces the container's content with the mafia's icon, or the default mafia icon when it
    /// has none.
    /// </summary>
    protected static void AddMafiaIcon(UIControl_Container container, DEMafiaWarMafia mafia)
    {
        container.RemoveAll();
        var iconDescriptor = mafia.iconDescriptor != null ? mafia.iconDescriptor : DEIconEditorNode.DefaultMafiaIcon();
        container.Add(iconDescriptor.CreateIconDrawCallEx(false, false, "1%ss"), true);
    }

    /// <summary>
    /// Passes a text function instead of a fixed string, so the news handler can build the text
    /// itself, including countdowns that read the war objects it captures.
    /// </summary>
    protected static void AddStatusMessage(UIControl_Container popUp, Func<string> func)
    {
        popUp.FindHandler<UIHandler_MafiaWarsNews>().AddTextFunc(func);
    }

    /// <summary>
    /// Appends the recent-matches header and block, fills them from the current response, then
    /// attaches a per-frame handler that refreshes the block from the server.
    /// </summary>
    protected static void AddRecentMatches(UIControl_Container popUp, DEObjectData responseData, int warId)
    {
        popUp.FindControl<UIControl_Grid>(true).Add(UISystem.CreateControl("mafiaWars_RecentMatches_Header"), true);
            
        var recentMatchesContainer = 
            UISystem.CreateControl<UIControl_Container>("mafiaWars_RecentMatches");
        var recentMatchGrid = recentMatchesContainer.FindControl<UIControl_Grid>(true);
        UpdateRecentMatchesInGrid(responseData, recentMatchGrid);
          
        popUp.FindControl<UIControl_Grid>(true).Add(recentMatchesContainer, true);

        // Add polling handler
        int intervalSeconds = 10;
        // The first poll can happen 10 seconds after the block is built.
        var nextUpdate = DateTime.Now.AddSeconds(intervalSeconds);
        bool requestInProgress = false;
        // The handler always returns true. The state it uses lives in the captured locals, so each
        // block polls on its own.
        recentMatchesContainer.AddHandler(cw =>
        {
            // Only one request may be in flight; the flag is cleared in the response callback.
            if (requestInProgress)
            {
                return true;
            }
            
            // Polls only when the connection queue is empty and the interval has passed, so
            // polling never queues behind other requests.
            if (Game.serverConnection.queueSize <= 0 && nextUpdate < DateTime.Now)
            {
                var request = new DEServerRequest();
                request.SetString("action", "mafia_wars_recentmatches");
                request.SetInt("warId", warId);
                request.SetResponseCallback(rd =>
                {
                    UpdateRecentMatchesInGrid(rd, recentMatchGrid);
                    recentMatchGrid.Update();
                    
                    // The next poll is timed from when the response arrives, not from when the
                    // request was sent.
                    requestInProgress = false;
                    nextUpdate = DateTime.Now.AddSeconds(intervalSeconds);
                });
                
                Game.serverConnection.Enqueue(request);
                requestInProgress = true;
            }

            return true;
        });
    }

    /// <summary>
    /// Rebuilds the grid with up to three recent matches, read from "recentmatch_0" onward,
    /// stopping at the first missing key.
    /// </summary>
    protected static void UpdateRecentMatchesInGrid(DEObjectData responseData, UIControl_Grid grid)
    {
        grid.RemoveAll();

        int maxRecentMatches = 3;
        
        // Spacers go only between cells, never before the first one.
        for (int i = 0; responseData.ContainsKey("recentmatch_" + i) && i < maxRecentMatches; ++i)
        {
            if (i != 0)
            {
                grid.Add(UISystem.CreateControl("recentMatchInfo_Spacer"), true);
            }

            var match = DEMafiaWarMatch.FromData(responseData.GetData("recentmatch_" + i));
            // Players are looked up by the match's attacker and target ids; their group and
            // display names then come from the players' groupId and gameStateId.
            var attackerPlayer = DEMafiaWarPlayer.FromData(responseData.GetData("player_" + match.attackerId));
            var defenderPlayer = DEMafiaWarPlayer.FromData(responseData.GetData("player_" + match.targetId));

            var attackerGroupName = responseData.GetString("groupName_" + attackerPlayer.groupId);
            var defenderGroupName = responseData.GetString("groupName_" + defenderPlayer.groupId);

            var attackerPlayerName = responseData.GetString("playername_" + attackerPlayer.gameStateId);
            var defenderPlayerName = responseData.GetString("playername_" + defenderPlayer.gameStateId);
            
            var recentMatchCell = UISystem.CreateControl<UIControl_Container>("recentMatchInfo");

            // Labels 
            recentMatchCell.FindControl<UIControl_Label>("player_a_name", true).text = attackerPlayerName;
            recentMatchCell.FindControl<UIControl_Label>("player_b_name", true).text = defenderPlayerName;
            recentMatchCell.FindControl<UIControl_Label>("mafia_a_name", true).text = attackerGroupName;
            recentMatchCell.FindControl<UIControl_Label>("mafia_b_name", true).text = defenderGroupName;
            
            // Player A Icon Container
            recentMatchCell.FindControl<UIControl_Container>("playerAContainer", true).RemoveChildrenOfType<UIControl_Sprite>();

            var iconDescriptorA = DEIconEditorNode.DefaultPlayerIcon();
            var iconDataA = responseData.GetData("playericon_" + attackerPlayer.gameStateId);
            if (iconDataA != null)
            {
                iconDescriptorA = DEIconDescriptor.FromData(iconDataA);
            }

            recentMatchCell.FindControl<UIControl_Container>("playerAContainer", true).Add(iconDescriptorA.CreateIconDrawCallEx(), true);
            
            // Player B Icon Container
            recentMatchCell.FindControl<UIControl_Container>("playerBContainer", true).RemoveChildrenOfType<UIControl_Sprite>();

            var iconDescriptorB = DEIconEditorNode.DefaultPlayerIcon();
            var iconDataB = responseData.GetData("playericon_" + defenderPlayer.gameStateId);
            if (iconDataB != null)
            {
                iconDescriptorB = DEIconDescriptor.FromData(iconDataB);
            }

            recentMatchCell.FindControl<UIControl_Container>("playerBContainer", true).Add(iconDescriptorB.CreateIconDrawCallEx(), true);


            // Handle live icon
            int battleId = responseData.GetInt("liveBattleFrame_" + match.battleId);
            // A positive value under "liveBattleFrame_<battleId>" marks the battle as live: the
            // defender's icon gets an attack animation. Otherwise the "live" label is removed.
            if (battleId <= 0)
            {
                recentMatchCell.FindControl<UIControl_Label>("liveText", true).RemoveFromTree();
            }
            else
            {
                recentMatchCell.FindControl<UIControl_Container>("playerBContainer", true)
                    .Add(UISystem.CreateControl<UIControl_Container>("mafiaWars_Match_AttackAnimation"), true);
            }

            // Button
            int localBattleId = match.battleId;
            // The id is copied to a local variable, which the menu handler captures. A cell with
            // no battle id above zero loses its button.
            if (localBattleId > 0)
            {
                recentMatchCell.FindControl<UIControl_Button>(true).AddHandler(null, cw =>
                {
                    var builder = new PopUpMenuBuilder();
                    builder.AddButton(UIText.Get("view_raid"), c =>
                    {
                        GameScreen_Town_Battle_Replay.GoTo(localBattleId);
                    }, 0, true);
                    
                    builder.Display();
                });
            }
            else
            {
                recentMatchCell.FindControl<UIControl_Button>(true).RemoveFromTree();
            }
            
            grid.Add(recentMatchCell, true);
        }
        
        grid.Realign();
    }

    /// <summary>
    /// Adds the weapons block, resets the news list and queues status lines chosen by the war
    /// state: a current war in progress, a finished current war, or no current war. Enrol controls
    /// are shown unless the player's mafia is already in the running war.
    /// </summary>
    protected static void AddStatusInfo(UIControl_Container popUp, DEObjectData responseData)
    {
        // This block must be added first: AddEnrollControls looks it up by name to place the join
        // button.
        popUp.FindControl<UIControl_Grid>(true).Add(
            UISystem.CreateControl("mafiaWars_Weapons"), true);

        var currentWar = DEMafiaWar.FromData(responseData.GetData("currentWar"));

        var nextWar = DEMafiaWar.FromData(responseData.GetData("nextWar"));
            
        var currentWarPlayerMafiaEnrolled = responseData.GetBool("currentWarPlayerMafiaEnrolled");
        var nextWarPlayerMafiaEnrolled = responseData.GetBool("nextWarPlayerMafiaEnrolled");
            
        // Clears the earlier text functions, so repeated calls do not pile up messages.
        popUp.FindHandler<UIHandler_MafiaWarsNews>().ResetList();

        if (currentWar != null && currentWar.isInProgress)
        {
            AddStatusMessage(popUp, () =>
            {
                if (!currentWar.clearedToStart)
                {
                    return UIText.Get("wait_while_matches_are_created");
                }
                else
                {
                    // Rounds appear to be zero-based. With rounds = 3, currentRound 0 or 1 reads
                    // "round 1 of 3" or "round 2 of 3", and currentRound 2 takes the war-ends
                    // branch, prefixed with "last round" because there is more than one round.
                    if (currentWar.currentRound >= currentWar.rounds - 1)
                    {
                        var message = UIText.Get("mafia_wars_war_ends_in",
                            UIText.TimeSpanToUserFriendlyLongString(currentWar.timeToEndCurrentRound));
                        
                        if (currentWar.rounds > 1)
                        {
                            message = UIText.Get("mafia_wars_round_last_in_progress") + " " + message;
                        }
                        
                        return message;
                    }
                    
                    return UIText.Get("mafia_wars_round_n_in_progress_1", (currentWar.currentRound + 1).ToString(), currentWar.rounds.ToString());
                }
            });

            if (currentWar.isInProgress)
            {
                AddStatusMessage(popUp, () =>
                {
                    return UIText.Get("mafia_wars_round_n_in_progress_2", 
                        UIText.TimeSpanToUserFriendlyLongString(currentWar.timeToEndCurrentRound));
                });
            }
            
            // While a war is running, the enrol controls for the next war appear only if the
            // player's mafia is not in the current one.
            if (!currentWarPlayerMafiaEnrolled)
            {
                AddEnrollControls(popUp, responseData, nextWar, nextWarPlayerMafiaEnrolled);
            }
        }
        else if(currentWar != null)
        {
            // A current war that is not in progress counts as over; the next war's controls are
            // offered.
            AddStatusMessage(popUp, () =>
            {
                return UIText.Get("mafia_wars_war_is_over");
            });
            
            AddEnrollControls(popUp, responseData, nextWar, nextWarPlayerMafiaEnrolled);
        }
        else
        {
            AddEnrollControls(popUp, responseData, nextWar, nextWarPlayerMafiaEnrolled);
        }
        
        // The vault reminder is queued in every branch, after the other messages.
        AddStatusMessage(popUp, () =>
        {
            return UIText.Get("collect_prizes_from_vault");
        });
    }

    protected static void AddSpacer(UIControl_Container popUp)
    {
        popUp.FindControl<UIControl_Grid>(true).Add(
            UISystem.CreateControl("mafiawars_spacer"), true);
    }

    /// <summary>
    /// Adds a prize title and one card per prize, after a warning for an empty list. A null league
    /// adds nothing, and null entries are logged and skipped.
    /// </summary>
    protected static void AddLeaguePrizes(UIControl_Container popUp, DEMafiaWarLeague league)
    {
        if (league == null)
        {
            return;
        }
        
        if (league.prizes.Count == 0)
        {
            DEDebug.LogWarning("There are no prizes in this league.");
            return;
        }

        popUp.FindControl<UIControl_Grid>(true).Add(
            UISystem.CreateControl("mafiaWars_Prizes_Title"), true);
        
        for (int i = 0; i < league.prizes.Count; ++i)
        {
            var prize = league.prizes[i];

            if (prize == null)
            {
                DEDebug.LogError("Prize is null");
                continue;
            }

            var prizeContainer = UISystem.CreateControl<UIControl_Container>("mafiaWars_Prize");

            // Reputation prizes go to the whole alliance: the card shows the reputation icon,
            // drops the lower split label and shrinks the count text. Currency prizes show their
            // icon, the formatted amount and how many top players share it.
            if (prize.isMafiaReputationGain)
            {
                prizeContainer.FindControl<UIControl_Sprite>("prizeCurrencyIcon", true).MakeInfoUnique().spriteId = "icon_reputation";
                prizeContainer.FindControl<UIControl_Label>("loot_amount", true).text = "x " + prize.mafiaReputationGain;
                prizeContainer.FindControl<UIControl_Label>("player_count", true).text = UIText.Get("alliance");
                prizeContainer.FindControl<UIControl_Label>("deed_text", true).text = prize.GetText();
                prizeContainer.FindControl<UIControl_Label>("split_bottom", true).RemoveFromTree();
                prizeContainer.FindControl<UIControl_Label>("player_count", true).MakeInfoUnique().fontSize = "7%ss";
            }
            else
            {
                prizeContainer.FindControl<UIControl_Sprite>("prizeCurrencyIcon", true).MakeInfoUnique().spriteId =
                    prize.currencyPrize.iconName;
                prizeContainer.FindControl<UIControl_Label>("loot_amount", true).text =
                    "x " + UIText.FormatNumber(prize.currencyPrize.amount);
                prizeContainer.FindControl<UIControl_Label>("player_count", true).text =
                    prize.distributedAmongTopPlayers.ToString();
                prizeContainer.FindControl<UIControl_Label>("deed_text", true).text =
                    prize.GetText();
            }
            
            popUp.FindControl<UIControl_Grid>(true).Add(prizeContainer, true);
        }
    }

    /// <summary>
    /// Shows the next war's countdown, then one of three things: a hint to join a mafia when the
    /// home town has no group id above zero, a note that the mafia has already joined, or a join
    /// button.
    /// </summary>
    protected static void AddEnrollControls(UIControl_Container popUp, DEObjectData responseData, DEMafiaWar nextWar, bool nextWarPlayerMafiaEnrolled)
    {
        if (nextWar == null)
        {
            return;
        }

        AddStatusMessage(popUp, () =>
        {
            return UIText.Get("mafia_wars_next_war_starts_in",
                UIText.TimeSpanToUserFriendlyLongString(nextWar.timeToStart));
        });
            
        // A group id of zero or below is treated as no mafia.
        if (Game.lastKnownHomeTown.groupId <= 0)
        {
            AddStatusMessage(popUp, () =>
            {
                return UIText.Get("mafia_wars_join_a_mafia_to_compete");
            });
        }
        else if (nextWarPlayerMafiaEnrolled)
        {
            AddStatusMessage(popUp, () =>
            {
                return UIText.Get("mafia_wars_your_mafia_has_joined_next");
            });
        }
        else
        {
            var joinButton = UISystem.CreateControl<UIControl_Container>("mafiaWarsButtonLarge");
            joinButton.SetTextIdInChildLabels("mafia_wars_enter_war");
            joinButton.FindControl<UIControl_Button>(true).AddHandler(null, cw =>
            {
                // The authority check runs at click time. Only after the dismissable tip is
                // confirmed is the join request sent.
                if (DEMafiaWar.HasAuthorityToJoinWar(Game.lastKnownHomeTown))
                {
                    PopupWindows.DisplayDismissableTipPopUp("join_mafia_war", UIText.Get("tip"),
                        UIText.Get("mafia_wars_join_tip"), () =>
                    {
                        var request = new DEServerRequest();
                        request.SetString("action", "mafia_wars_joinnextglobalwar");
                        request.SetResponseCallback(rd =>
                        {
                            if (rd.GetBool("success"))
                            {
                                // The confirm action and the dismiss action of the success popup
                                // both open the war overview with id -1.
                                var gotoBlock = new Action(() =>
                                {
                                    PopupWindow_MafiaWars.PushCommand_ShowWarOverview(-1);
                                });

                                AudioManager.Play("mafia_wars_joined");
                                
                                PopupWindows.DisplayConfirmPopUp(UIText.Get("info"),
                                    UIText.Get("mafia_wars_you_have_joined"), gotoBlock,
                                    60, 60, "okay_exclamation", gotoBlock, true, true);
                            }
                            else if (rd.GetInt("minNumberOfPlayers") > 0)
                            {
                                // A failure carrying a minimum player count shows that count;
                                // other failures show nothing here.
                                PopupWindows.DisplayConfirmPopUp(UIText.Get("info"),
                                    UIText.Get("mafia_wars_failed_min_players", rd.GetInt("minNumberOfPlayers").ToString()), null,
                                    60, 60, "okay_exclamation");
                            }
                        });
                        Game.serverConnection.Enqueue(request);
                        // The button is disabled as soon as the request is queued, which blocks a
                        // second join while the first is pending.
                        joinButton.FindControl<UIControl_Button>(true).enabled = false;
                    }, 70, 70, "okay_exclamation");
                }
                else
                {
                    PopupWindows.DisplayConfirmPopUp(UIText.Get("info"),
                        UIText.Get("mafia_wars_not_high_enough_to_join"), null,
                        60, 60, "okay_exclamation");
                }
            });
            
            // Relies on the weapons block having been added by AddStatusInfo earlier in the same
            // build.
            var weaponsContainer = popUp.FindControl<UIControl_Container>("mafiaWars_Weapons", true);
            if (weaponsContainer != null)
            {
                weaponsContainer.Add(joinButton, true);   
            }
            else {
                DEDebug.LogError("Unable to find mafiaWars_Weapons");
            }
        }
    }

    /// <summary>
    /// Always adds a spacer, and adds the join-a-mafia bar only when the home town has no group id
    /// above zero.
    /// </summary>
    protected static void AddJoinMafiaBarIfNecessary(UIControl_Container popUp)
    {
        AddSpacer(popUp);
        if (Game.lastKnownHomeTown.groupId <= 0)
        {
            popUp.FindControl<UIControl_Grid>(true).Add(
                UISystem.CreateControl("mafiaWars_MafiaPlayer_Join_Mafia"), true);
        }
    }
}
