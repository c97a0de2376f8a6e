/*
 * Timer for a live attack, visible until either end flag is set: before the first deployment it
 * counts down the start time, and afterwards the simulator formats the battle time remaining.
 */
using System;
using UnityEngine;
using Priralin;

public class UIGroup_BattleTimer_Battle : UIGroup_BattleTimer
{
	GameScreen_Town_Battle_Attack battleScreen;

	public UIGroup_BattleTimer_Battle (GameScreen_Town_Battle_Attack battleScreen)
	{
		this.battleScreen = battleScreen;
	}

	public override bool ShouldBeVisible()
	{
		return !UIGroupState.hasBattleEnded && battleScreen.battle != null && !battleScreen.battle.battleEndedConditionReached;
	}

	public override string GetTimerText ()
	{
		if (!battleScreen.HasBattleStarted())
		{
			// Time left to deploy the first unit before the raid is called off.
			TimeSpan ts = TimeSpan.FromSeconds(Mathf.Max(0f, battleScreen.timeToStartBattle));
			// The time is clamped at zero first, and minutes get a fixed leading zero, so 75
			// seconds reads 01:15.
			return UIText.Get("battle_starts_in", "0" + ts.Minutes + (ts.Seconds < 10 ? ":0" : ":") + ts.Seconds);
		}
		return DEBattleSimulator.CyclesElapsedToTimeRemainingString(battleScreen.battle.cyclesSinceBattleStarted);
	}
}
