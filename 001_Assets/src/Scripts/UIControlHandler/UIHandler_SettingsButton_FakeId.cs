using UnityEngine;
using Priralin;

/// <summary>Buy a fake id: pay to change the player's name.</summary>
public class UIHandler_SettingsButton_FakeId : UIHandler_SettingsButton {
    public override void OnClick_Impl() {
        DEGameState home = Game.lastKnownHomeTown;
        if (home == null) {
            return;
        }
        PopupWindows.DoActionWithCurrencyOffer(home, home.ComputeCostToChangeName(), () => {
            UIHandler_TutorialController.DisplayEnterNameDialog("fake_id", "enter_name", true);
        }, "fakeId");
    }
}
