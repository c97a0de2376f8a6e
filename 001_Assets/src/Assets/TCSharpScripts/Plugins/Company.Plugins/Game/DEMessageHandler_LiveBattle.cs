/*
 * Handles "liveBattle" messages. On the town home screen, a positive battleId not among the
 * recorded ids triggers the alert: it closes all popups, plays music, and shows a being-attacked
 * popup. Both the popup's action and a three-second timeout open the instant-attack replay. Shown
 * ids are kept in PlayerPrefs under numbered keys, newest at 0. HandleMessage always returns true,
 * so the client logs no failure for it.
 */
using System;
using Priralin;
using UnityEngine;

public class DEMessageHandler_LiveBattle : DEMessageHandler
{
	public string messageType
	{
		get
		{
			return "liveBattle";
		}
	}

	public bool HandleMessage(DEObjectData data)
	{
		int battleId = data.GetInt("battleId");
		if (battleId > 0 && Game.currentScreenId == GameScreenId.Town_Home)
		{
			this.StartLiveReplay(battleId);
		}
		return true;
	}

	private void StartLiveReplay(int battleId)
	{
		if (this.HasLiveBattleBeenPlayed(battleId))
		{
			return;
		}
		PopupWindows.CloseAllPopUpWindows();
		UIControl_Container attackPopUp = PopupWindows.DisplayBeingAttackedPopUp(battleId, delegate
		{
			GameScreen_Town_Battle_Replay.GoTo_InstantAttack(battleId);
		});
		DateTime popUpTime = DE.serverNow;
		attackPopUp.AddHandler(new UIControlHandler_Delegate(delegate(UIControl c)
		{
			// Runs for the popup while it exists; after 3 seconds of server time it removes the
			// popup, starts the replay and returns false.
			if ((DE.serverNow - popUpTime).TotalSeconds > 3.0)
			{
				attackPopUp.RemoveFromTree();
				GameScreen_Town_Battle_Replay.GoTo_InstantAttack(battleId);
				return false;
			}
			return true;
		}, null, null));
		attackPopUp.MakeInfoUnique().zOffset += 0.5f;
		AudioManager.Play("music_instant_attacked");
		this.RecordLiveBattleShown(battleId);
	}

	private bool HasLiveBattleBeenPlayed(int battleId)
	{
		// Only keys 0 to 19 are consulted.
		for (int i = 0; i < 20; i++)
		{
			if (PlayerPrefs.GetInt("shownInstantAttack_" + i, -1) == battleId)
			{
				return true;
			}
		}
		return false;
	}

	private void RecordLiveBattleShown(int battleId)
	{
		// Shifts each stored id up one slot, working from the top down so every value is copied
		// before it is overwritten. For example, ids at 0 and 1 move to 1 and 2, then the new id
		// goes to slot 0.
		for (int i = 50; i >= 0; i--)
		{
			if (PlayerPrefs.HasKey("shownInstantAttack_" + (i - 1)))
			{
				PlayerPrefs.SetInt("shownInstantAttack_" + i, PlayerPrefs.GetInt("shownInstantAttack_" + (i - 1)));
			}
		}
		PlayerPrefs.SetInt("shownInstantAttack_0", battleId);
	}

	private const int maxRecordedLiveBattleIds = 20;

	private const string iaPrefix = "shownInstantAttack_";
}
