using UnityEngine;
using Priralin;

/// <summary>Join the game's Discord; the first time pays the like/follow reward (command discord_joined).</summary>
public class UIHandler_SettingsButton_JoinDiscord : UIHandler_SettingsButton {
    public override void OnClick_Impl() {
        Application.OpenURL("https://discord.example/crimecoast");
        if (Game.lastKnownHomeTown != null && !Game.lastKnownHomeTown.attachedData.GetBool("discord_joined", false)) {
            DEObjectData messageData = new DEObjectData();
            messageData.SetString("id", "discord_joined");
            GameScreen_Town_Home.sendMessageFunc(messageData, false);
        }
    }
}
