using UnityEngine;
using Priralin;

/// <summary>Like the studio's page; the first time pays the like/follow reward (command pixel_squad_liked).</summary>
public class UIHandler_SettingsButton_FacebookLike_BelvaBex : UIHandler_SettingsButton {
    public override void OnClick_Impl() {
        Application.OpenURL("https://www.facebook.example/belvabex");
        if (Game.lastKnownHomeTown != null && !Game.lastKnownHomeTown.attachedData.GetBool("pixel_squad_liked", false)) {
            DEObjectData messageData = new DEObjectData();
            messageData.SetString("id", "pixel_squad_liked");
            GameScreen_Town_Home.sendMessageFunc(messageData, false);
        }
    }
}
