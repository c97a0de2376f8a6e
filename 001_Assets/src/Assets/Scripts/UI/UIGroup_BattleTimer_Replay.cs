/*
 * Drives the battle timer during a replay, reading elapsed cycles from the replay screen's battle.
 */
using UnityEngine;
using Priralin;

public class UIGroup_BattleTimer_Replay : UIGroup_BattleTimer
{
	GameScreen_Town_Battle_Replay battleScreen;

	public UIGroup_BattleTimer_Replay (GameScreen_Town_Battle_Replay battleScreen)
	{
		this.battleScreen = battleScreen;
	}

	public override bool ShouldBeVisible()
	{
		return !UIGroupState.hasBattleEnded;
	}

	public override string GetTimerText ()
	{
		// The elapsed cycle count is turned into a remaining-time string.
		return DEBattleSimulator.CyclesElapsedToTimeRemainingString(battleScreen.battle.cyclesSinceBattleStarted);
	}
}
