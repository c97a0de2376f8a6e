/*
 * Shows a player's statistics in a pop-up. CreateStatsFor fills a "playerStats" template: the icon
 * and name go into its left grid. Each statistic then becomes a label and value line appended to
 * the right grid through AddStat, normally followed by a separator. Display wraps that container
 * in a pop-up window, adds it to the safe-area UI root and returns it. Which lines appear depends
 * on whether the player has a group and whether gameStats is present. It also depends on the
 * confidential flag, which a stored preference can switch on but never off.
 */
using System;
using UnityEngine;
using Priralin;

public static class PopupWindow_PlayerStats
{
	/// <summary>
	/// CreateStatsFor returns null for a null game state, and that null is passed on as the window
	/// contents.
	/// </summary>
	public static UIControl_Container Display(DEGameState gameState, bool showConfidentialData)
	{
		return Game.uiSafeArea.Add<UIControl_Container>(PopupWindows.CreatePopUpWindowWithContents(UIText.Get("stats"),90,90,CreateStatsFor(gameState, showConfidentialData), null, true, 35, -1053, 0, true, true));
	}
	
	private static UIControl_Container CreateStatsFor(DEGameState gameState, bool showConfidentialData)
	{
		if(gameState == null)
		{
			DEDebug.LogError("gameState is null");
			return null;
		}
		
		UIControl_Container playerStats = UISystem.CreateControl<UIControl_Container>("playerStats");
		
		// A player with no icon of their own is drawn with the default player icon.
		DEIconDescriptor playerIcon = (gameState.playerIcon == null) ? DEIconEditorNode.DefaultPlayerIcon() : gameState.playerIcon;
		UIControl_Container playerIconContainer = playerIcon.CreateIconDrawCallEx(false,false);
		
		// If no icon control is produced, both the icon and its edit button are left out.
		// Otherwise the icon is sized to 20%ss each way and centred.
		if(playerIconContainer != null)
		{
			playerIconContainer.MakeInfoUnique().size = "20%ss,20%ss";
			playerIconContainer.info.align = "center";
			playerIconContainer.MakeInfoUnique().updateChildren = true;
			
			// The edit button appears only when the shown world id matches the home town's. It
			// gets a fresh empty info and sits inside the icon container. Clicking it closes all
			// pop-ups and opens the icon editor for this game state.
			if(gameState.worldId == Game.lastKnownHomeTown.worldId)
			{
				UIControl_Button editButton = new UIControl_Button();
				editButton.SetInfo(new UIControlInfo());
				editButton.AddHandler(null, delegate(UIControl owner){
					PopupWindows.CloseAllPopUpWindows();
					PopupWindow_IconEditor.DisplayPlayerIconEditor(gameState);
				});
				playerIconContainer.Add(editButton);
			}
			
			playerStats.FindControl<UIControl_Grid>("left_grid").Add(playerIconContainer);
		}
		
		
		// The player name is set both in the label's info and on the label itself, and the label
		// is placed at the bottom of a 10%ss-high area.
		UIControl_Label playerNameLabel = UISystem.CreateControl<UIControl_Label>("cleanText");
		playerNameLabel.MakeInfoUnique().text = gameState.playerName;
		playerNameLabel.info.fitToParentWidth = true;		
		playerNameLabel.info.textAlign = "bottom center";		
		playerNameLabel.info.height = "10%ss";
		
		playerNameLabel.text = gameState.playerName;
		playerNameLabel.info.offset = "0,1%ss";
		
		playerStats.FindControl<UIControl_Grid>("left_grid").Add(playerNameLabel);
		
		// A true argument stays true, and a stored "ShowConfidentialData" of exactly 1 also turns
		// the flag on. Any other stored value leaves the argument unchanged.
		showConfidentialData |= (PlayerPrefs.GetInt("ShowConfidentialData",0) == 1);
		
		// Group lines appear only for a non-empty group name. "member_since" is added only when
		// the join date is later than DateTime.MinValue. It shows the span from the server's
		// current time back to that join date.
		if(gameState.groupName != null && gameState.groupName.Length > 0)
		{
			AddStat(playerStats,"affiliation",gameState.groupName);
			AddStat(playerStats,"mafia_id",gameState.groupId.ToString());
			if(gameState.groupIdDateJoined > DateTime.MinValue)
				AddStat(playerStats,"member_since",UIText.TimeSpanToUserFriendlyLongString(DE.serverNow.Subtract(gameState.groupIdDateJoined)));
			AddStat(playerStats,"rank",PlayerSummary.TextForGroupStatus(gameState.groupStatus));
		}

		// The referral code is derived from the world id and is always shown, whatever the flags
		// or group.
		AddStat(playerStats,"referral_code", DEReferralCode.ToReferralCode(gameState.worldId));

        if (showConfidentialData)
        {
			AddStat(playerStats,"attack_power",UIText.FormatNumber(gameState.CalcBestAttainedAttack()));
			AddStat(playerStats,"defense",UIText.FormatNumber(gameState.CalcBestAttainedDefense()));
		}
		
		AddStat(playerStats,"skulls",UIText.FormatNumber(gameState.totalTrophies));	
		
		// The whole counter block depends on gameStats being non-null, though many of its values
		// are read from gameStats1.
		if(gameState.gameStats != null)
		{
			AddStat(playerStats,"raids_won",UIText.FormatNumber(gameState.gameStats.attacksWon));		
			AddStat(playerStats,"raids_defended",UIText.FormatNumber(gameState.gameStats.defensesWon));		
			AddStat(playerStats,"revenges_won",UIText.FormatNumber(gameState.gameStats.revengesWon));	
			AddStat(playerStats,"mafia_wars_attacks_won",UIText.FormatNumber(gameState.gameStats1.mafiaWarsAttacksWon));		
			AddStat(playerStats,"mafia_wars_defenses_won",UIText.FormatNumber(gameState.gameStats1.mafiaWarsDefensesWon));		
			AddStat(playerStats,"goons_donated",UIText.FormatNumber(gameState.gameStats.donatedTroops));
            AddStat(playerStats, "goons_received", UIText.FormatNumber(gameState.gameStats.receivedTroops));	
			AddStat(playerStats,"times_snitched",UIText.FormatNumber(gameState.gameStats.snitchCount));	
			AddStat(playerStats,"times_snitched_on",UIText.FormatNumber(gameState.gameStats.snitchedOnCount));	
			// Currency spending is listed only when the confidential flag is set.
			if(showConfidentialData)
			{
				AddStat(playerStats,"total_cash_spent",UIText.FormatNumber(gameState.gameStats1.totalCurrencyASpend));				
				AddStat(playerStats,"total_blue_spent",UIText.FormatNumber(gameState.gameStats.totalCurrencyBSpend));
			}
			AddStat(playerStats,"total_gold_collected",UIText.FormatNumber(gameState.gameStats.totalSpecialCurrencyCollectedFromMap));
			AddStat(playerStats,"parties_thrown",UIText.FormatNumber(gameState.gameStats1.partiesThrown));
			AddStat(playerStats,"parties_thrown_for_others",UIText.FormatNumber(gameState.gameStats1.partiesThrownForOthers));
			AddStat(playerStats,"structures_cloaked",UIText.FormatNumber(gameState.gameStats1.structuresCloaked));
			AddStat(playerStats,"structures_cloaked_for_others",UIText.FormatNumber(gameState.gameStats1.structuresCloakedForOthers));
			AddStat(playerStats,"sent_items",UIText.FormatNumber(gameState.gameStats1.sentItems));
			AddStat(playerStats,"received_items",UIText.FormatNumber(gameState.gameStats1.receivedItems));
			AddStat(playerStats,"showdown_raids_won",UIText.FormatNumber(gameState.gameStats1.showdownRaidsWon));
			AddStat(playerStats,"showdown_defenses_won",UIText.FormatNumber(gameState.gameStats1.showdownDefensesWon));
			AddStat(playerStats,"showdown_revenges_won",UIText.FormatNumber(gameState.gameStats1.showdownRevengesWon));
			AddStat(playerStats,"showdown_tourney_victories",UIText.FormatNumber(gameState.gameStats1.showdownTourneyVictories));
			// As the last counter line, it passes false so no separator follows it.
			AddStat(playerStats,"showdown_highest_arena_victories",UIText.FormatNumber(gameState.gameStats1.showdownTourneyHighestArenaVictories),false);
		}

		
		// With the flag set, a separator precedes the player id line, and that line gets no
		// separator after it.
		if(showConfidentialData)
		{
			playerStats.FindControl<UIControl_Grid>("right_grid").Add(UISystem.CreateControl("playerStats_Separator"));
			AddStat(playerStats,"player_id",gameState.worldId.ToString(),false);
		}

		// A 4%ss spacer closes the right grid after the last line.
		if(playerStats != null)
			playerStats.FindControl<UIControl_Grid>("right_grid").Add(UISystem.CreateControl("spacer")).MakeInfoUnique().height = "4%ss";
		
		return playerStats;
	}
	/// <summary>
	/// Takes a ready-made control for the left side. The line takes its height from that control's
	/// info. The template's own left label is removed and the control is added in its place before
	/// the line is realigned. Lines go to "right_grid" unless another grid id is given.
	/// </summary>
	private static void AddStat(UIControl_Container statsContainer, UIControl left, string right, bool addSeparator = true, string gridId = "right_grid")
	{
		UIControl_Container statInfoLine = UISystem.CreateControl<UIControl_Container>("playerStats_InfoLine");
		statInfoLine.MakeInfoUnique().height = left.info.height;
		statInfoLine.FindControl<UIControl_Label>("left").RemoveFromTree();
		
		statInfoLine.Add(left);
		statInfoLine.FindControl<UIControl_Label>("right").text = right;
		statInfoLine.Realign();
		
		statsContainer.FindControl<UIControl_Grid>(gridId).Add(statInfoLine);
		if(addSeparator)
			statsContainer.FindControl<UIControl_Grid>(gridId).Add(UISystem.CreateControl("playerStats_Separator"));
	}
	
	/// <summary>
	/// Fills the template's left label with the localized text for textId and the right label with
	/// the value unchanged.
	/// </summary>
	private static void AddStat(UIControl_Container statsContainer, string textId, string value, bool addSeparator = true, string gridId = "right_grid")
	{
		UIControl_Container statInfoLine = UISystem.CreateControl<UIControl_Container>("playerStats_InfoLine");
		statInfoLine.FindControl<UIControl_Label>("left").text = UIText.Get(textId);		
		statInfoLine.FindControl<UIControl_Label>("right").text = value;		
		
		statsContainer.FindControl<UIControl_Grid>(gridId).Add(statInfoLine);
		if(addSeparator)
			statsContainer.FindControl<UIControl_Grid>(gridId).Add(UISystem.CreateControl("playerStats_Separator"));

	}
}
