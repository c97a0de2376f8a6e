/*
 * Shows on or off from the home town's onlineIndicator flag. A click only sends an
 * online_indicator_change message, so the label changes once the home town reflects the change.
 */
using UnityEngine;
using Priralin;

public class UIHandler_SettingsButton_OnlineIndicator : UIHandler_SettingsButton {
    private string on = UIText.Get("on");
    private string off = UIText.Get("off");

    public override bool Update() {
        base.Update();
        // With no known home town, the button shows off.
        if (Game.lastKnownHomeTown != null && Game.lastKnownHomeTown.onlineIndicator) {
            label.text = on;
            SetButtonColor(UIColor.green);
        } else {
            label.text = off;
            SetButtonColor(Color.gray);
        }
        return true;
    }

    public override void OnClick_Impl() {
        DEObjectData messageData = new DEObjectData();
        messageData.SetString("id", "online_indicator_change");
        GameScreen_Town_Home.sendMessageFunc(messageData, false);
    }
}
