/*
 * Adds the player's name, group name and a status line to the base resource meters. Show relies on
 * base.Show to create the container. Outside battles it wires the info popups; inside battles it
 * strips them. It then fills in the names. Update keeps the status label current: a percentage of
 * standing structures in normal battles, or a points value in showdown raids.
 */
using Priralin;
using UnityEngine;

public class UIGroup_ResourceMeters_NoRunes : UIGroup_ResourceMeters {
	int lastPercentageFunctional = -1;
	public override bool ShouldBeVisible () {
		GameScreen_Town_Battle battle = Game.currentScreen as GameScreen_Town_Battle;
		if (battle != null) {
			// On battle screens the group hides once the battle ends; on any other screen it stays
			// visible.
			return (!UIGroupState.hasBattleEnded);
		}
		return true;
	}
	public override void Show () {
		base.Show ();

		DEGameState gameState = (Game.currentScreen as GameScreen_Town).world;
		if (container.FindControl <UIControl_Container> ("percentageOperational", true) != null)
			container.FindControl <UIControl_Label> ("percentageOperational", true).visible = true;

		bool battleOrReplay = Game.currentScreen is GameScreen_Town_Battle;

		if (!battleOrReplay) {
			container.FindControl <UIControl_Button> ("playerInfoButton", true).AddHandler (null, delegate (UIControl c) {
				PopupWindow_PlayerStats.Display (gameState, false);
			});
			UIControl_Button mafiaInfo = container.FindControl <UIControl_Button> ("mafiaInfoButton", true);
			// Without a group info button, Show returns here, before the names are filled and the
			// fade-in handler is added.
			if (mafiaInfo == null)
				return;
			mafiaInfo.AddHandler (null, delegate (UIControl c) {
				if (gameState.groupId > 0) {
					PopupWindow_GroupView.Display (gameState.groupId);
				}
			});
		} else {
			container.FindControl <UIControl_Sprite> ("icon_info", true).RemoveFromTree ();
			container.FindControl <UIControl_Button> ("mafiaInfoButton", true).RemoveFromTree ();
			container.FindControl <UIControl_Label> ("playerName", true).MakeInfoUnique ().offset = "-0.5%ss,0.5%ss";
		}

		string playerName = "";
		string mafiaName = "";
		if (Game.currentScreen is GameScreen_Town_Battle_Attack_SinglePlayer) {
			// Single-player levels show the level title, looked up by a text key built from
			// levelId, and no group name.
			playerName = UIText.Get ("level_" + GameScreen_Town_Battle_Attack_SinglePlayer.levelId + "_title");
			mafiaName = "";
		} else {
			playerName = gameState.playerName;
			mafiaName = gameState.groupName;
			if (mafiaName == null || mafiaName.Length <= 0) {
				mafiaName = UIText.Get ("no_mafia");
			}
		}
		container.FindControl <UIControl_Label> ("playerName", true).text = playerName;
		container.FindControl <UIControl_Label> ("mafiaName", true).text = mafiaName;

		container.AddHandler (new UIHandler_AlphaFadeIn ());
	}
	public override void Update () {
		base.Update ();
		if (container != null) {
			GameScreen_Town town = Game.currentScreen as GameScreen_Town;
			if (town != null) {
				if (!town.world.isShowdownRaid) {
					// A destroyed fraction of 0.37 gives 63 percent functional. The label is
					// rewritten only when the truncated integer changes, and the -1 start forces
					// the first write.
					float percentageFunctional = (1.0f - town.world.CalcPercentageOfDestroyedStructures (false)) * 100;

					if (lastPercentageFunctional != (int)percentageFunctional) {
						lastPercentageFunctional = (int)percentageFunctional;
						UIControl_Label label = container.FindControl <UIControl_Label> ("percentageOperational", true);
						if (label != null) {
							label.text = UIText.Get ("operational", lastPercentageFunctional.ToString ());
						}
					}
				} else {
					float percentageCapturedPlusDefensesRequired = town.world.CalcPercentageOfDestroyedStructures (false);
					if (lastPercentageFunctional != percentageCapturedPlusDefensesRequired) {
						lastPercentageFunctional = (int)percentageCapturedPlusDefensesRequired;

						// In showdown raids the label shows points derived from the battle's min
						// and max points, the destroyed fraction and the destroyed defensive
						// fraction, padded with a space on each side.
						int points = DEGameState.CalcChangeGivenMinMaxPoints (town.world.battleMinPoints, town.world.battleMaxPoints, percentageCapturedPlusDefensesRequired, null, null, true, town.world.CalcPercentageOfDestroyedDefensiveStructures ());
						UIControl_Label label = container.FindControl <UIControl_Label> ("percentageOperational", true);
						if (label != null) {
							label.text = " " + points.ToString () + " ";
						}
					}
				}
			}
		}
	}
}
