using UnityEngine;
using Priralin;

/// <summary>Like the game's page; the first time pays the like/follow reward (command facebook_liked).</summary>
public class UIHandler_SettingsButton_FacebookLike : UIHandler_SettingsButton {
    public override void OnClick_Impl() {
        Application.OpenURL("https://www.facebook.example/crimecoast");
        if (Game.lastKnownHomeTown != null && !Game.lastKnownHomeTown.attachedData.GetBool("facebook_liked", false)) {
            DEObjectData messageData = new DEObjectData();
            messageData.SetString("id", "facebook_liked");
            GameScreen_Town_Home.sendMessageFunc(messageData, false);
        }
    }
}
