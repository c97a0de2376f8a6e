using UnityEngine;
using Priralin;

/// <summary>
/// During a replay: who attacks whom ("replaySummary": labels "attackerName", "defenderName");
/// at its end, when asked, the results window.
/// </summary>
public class UIGroup_ReplaySummary : UIGroup_RaidSummary
{
	bool showResultsAtEnd;
	UIControl_Container header;

	public UIGroup_ReplaySummary(bool showResultsAtEnd)
	{
		this.showResultsAtEnd = showResultsAtEnd;
	}

	// An instant attack's live replay has no home button: its results window is the way home.
	public override bool ShouldBeVisible()
	{
		return (showResultsAtEnd || GameScreen_Town_Battle_Replay.instantAttackMode) && base.ShouldBeVisible();
	}

	public override void Update()
	{
		base.Update();

		GameScreen_Town_Battle battleScreen = Game.currentScreen as GameScreen_Town_Battle;
		bool headerWanted = battleScreen != null && battleScreen.battle != null && !battleScreen.HasBattleEnded() && !UIGroupState.fullScreenUIOpen;
		if (headerWanted && header == null)
		{
			DEGameState target = battleScreen.battle.gameState;
			header = UISystem.CreateControl<UIControl_Container>("replaySummary");
			header.FindControl<UIControl_Label>("attackerName", true).text = target.attacker != null ? target.attacker.playerName : string.Empty;
			header.FindControl<UIControl_Label>("defenderName", true).text = target.playerName;
			Game.uiSafeArea.Add(header);
		}
		else if (!headerWanted && header != null)
		{
			FadeOutAndDie(header);
			header = null;
		}
	}

	public override void Shutdown()
	{
		if (header != null)
		{
			header.RemoveFromTree();
			header = null;
		}
		base.Shutdown();
	}
}
