/*
 * Results group for any battle screen whose battle has ended. Show builds the results handler
 * first and gives it the battle summary, and only then creates and attaches the popup. The popUp
 * field marks the group as shown, and since Hide does nothing, the popup stays up until Shutdown.
 */
using UnityEngine;
using Priralin;

/// <summary>When the raid ends, shows the results window ("raidEndedPopUp", run by UIHandler_RaidEnded).</summary>
public class UIGroup_RaidSummary : UIGroup
{
	protected UIControl_Container popUp;

	public override void Shutdown()
	{
		if (popUp != null)
		{
			popUp.RemoveFromTree();
			popUp = null;
		}
	}

	public override bool IsVisible()
	{
		return popUp != null;
	}

	public override bool ShouldBeVisible()
	{
		GameScreen_Town_Battle battleScreen = Game.currentScreen as GameScreen_Town_Battle;
		return battleScreen != null && battleScreen.HasBattleEnded();
	}

	// The window closes itself and leaves the screen.
	public override void Hide()
	{
	}

	/// <summary>
	/// An attack uses the skull stakes set on its screen; other battle screens fall back to the min
	/// and max points stored in the battle's game state. Subclasses may override this to build a
	/// different summary.
	/// </summary>
	protected virtual DEBattleSummary CreateBattleSummary(GameScreen_Town_Battle battleScreen)
	{
		GameScreen_Town_Battle_Attack attackScreen = battleScreen as GameScreen_Town_Battle_Attack;
		return battleScreen.battle.gameState.GetFinalBattleSummary(battleScreen.battle.gameState.attacker, battleScreen.battleId,
			attackScreen != null ? attackScreen.minSkulls : battleScreen.battle.gameState.battleMinPoints,
			attackScreen != null ? attackScreen.maxSkulls : battleScreen.battle.gameState.battleMaxPoints);
	}

	public override void Show()
	{
		if (popUp != null)
		{
			return;
		}
		UIHandler_RaidEnded raidEnded = new UIHandler_RaidEnded();
		raidEnded.battleSummary = CreateBattleSummary(Game.currentScreen as GameScreen_Town_Battle);
		popUp = UISystem.CreateControl<UIControl_Container>("raidEndedPopUp");
		popUp.AddHandler(raidEnded);
		Game.uiSafeArea.Add(popUp);
	}
}
