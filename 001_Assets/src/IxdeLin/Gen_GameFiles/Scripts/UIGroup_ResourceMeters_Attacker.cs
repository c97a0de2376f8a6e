/*
 * Shows the attacker's name, group name and two meters during a battle, taking its numbers from
 * the first UIGroup_ResourceMeters in the town screen's group manager rather than from the world.
 * Show fills the labels once; Update then redraws a meter only when its pair of values changes.
 * Hide starts a fade-out and clears the reference at once, so IsVisible turns false before the
 * fade ends.
 */
using Priralin;
using UnityEngine;

public class UIGroup_ResourceMeters_Attacker : UIGroup {
	protected UIControl_Container container;
	UIGroup_ResourceMeters mainMeters;
	/// <summary>
	/// Last drawn values start at -1, so the first successful read always differs and draws both
	/// meters.
	/// </summary>
	int maxCash = -1;
	int cash = -1;
	int maxBlue = -1;
	int blue = -1;
	public override void Shutdown () {
		if (container != null) {
			container.RemoveFromTree ();
			container = null;
		}
	}
	public override bool IsVisible () {
		return container != null;
	}
	public override bool ShouldBeVisible () {
		return !UIGroupState.fullScreenWindowOpen && !UIGroupState.hasBattleEnded;
	}
	public override void Hide () {
		if (container != null) {
			FadeOutAndDie (container);
			container = null;
		}
	}
	public override void Show () {
		if (container != null)
			return;
		
		container = UISystem.CreateControl <UIControl_Container> ("resourceMeters_attacker");

		DEGameState gameState = (Game.currentScreen as GameScreen_Town).world.attacker;
		// A null or empty player name falls back to the localized "you" text; a null or empty
		// group name leaves the label blank.
		container.FindControl <UIControl_Label> ("playerName", true).text = (gameState.playerName != null && gameState.playerName.Length > 0) ? gameState.playerName : UIText.Get ("you");
		container.FindControl <UIControl_Label> ("mafiaName", true).text = (gameState.groupName != null && gameState.groupName.Length > 0) ? gameState.groupName : "";
		container.FindControl <UIControl_Sprite> ("icon_info", true).RemoveFromTree ();
		container.FindControl <UIControl_Button> ("mafiaInfoButton", true).RemoveFromTree ();

		Game.uiSafeArea.Add (container);
	}
	public override void Update () {
		base.Update ();

		if (mainMeters == null) {
			GameScreen_Town town = Game.currentScreen as GameScreen_Town;
			// The group is cached once found; while the lookup returns null it is retried every
			// frame.
			mainMeters = town.GetUIGroupManager().GetFirst <UIGroup_ResourceMeters> ();
		}

		int cash, blue, maxCash, maxBlue, necrobulb, maxNecrobulb;
		if (mainMeters != null && mainMeters.GetValues (out cash, out blue, out maxCash, out maxBlue, out necrobulb, out maxNecrobulb) && container != null) {
			if (this.maxCash != maxCash || this.cash != cash) {
				this.maxCash = maxCash;
				this.cash = cash;
				// The meter shows maxCash - cash out of maxCash: with maxCash 1000 and cash 250 it
				// reads 750 and fills to 0.75, and a maxCash of 0 or less gives 0 instead of
				// dividing by zero.
				UIGroup_ResourceMeters.SetMeterPercentageValueAndColor (container.FindControl <UIControl_Container> ("meterA", true), maxCash - cash, maxCash, maxCash <= 0 ? 0 : DEMath.Clamp01 ((float)(maxCash - cash) / maxCash), UIColor.green * 0.85f);
			}
			if (this.maxBlue != maxBlue || this.blue != blue) {
				this.maxBlue = maxBlue;
				this.blue = blue;
				// This is checked only when the blue values change: with no necrobulb capacity,
				// the second meter and its spacer are removed and the layout realigned instead of
				// drawn.
				if (maxNecrobulb <= 0) {
					if (container.FindControl <UIControl_Container> ("meterB", true) != null) {
						container.FindControl <UIControl> ("badbluemeter", true).RemoveFromTree ();
						container.FindControl <UIControl> ("badbluespacer", true).RemoveFromTree ();
						container.Realign ();
					}
				} else {
					UIGroup_ResourceMeters.SetMeterPercentageValueAndColor (container.FindControl <UIControl_Container> ("meterB", true), maxBlue - blue, maxBlue, maxBlue <= 0 ? 0 : DEMath.Clamp01 ((float)(maxBlue - blue) / maxBlue), Color.cyan * 0.85f);
				}
			}
		}
	}
}
