/*
 * Toggles the social login. On every update the label and colour follow FBManager.IsLoggedIn. A
 * click logs out, or requests a login with the public_profile read permission.
 */
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class UIHandler_SettingsButton_FacebookLogin : UIHandler_SettingsButton {
    /// <summary>
    /// Both texts are fetched once, when the handler is created, not on each update.
    /// </summary>
    private string logIn = UIText.Get("log_in");
    private string logOut = UIText.Get("log_out");

    public override bool Update() {
        base.Update();
        if (FBManager.IsLoggedIn) {
            label.text = logOut;
            SetButtonColor(UIColor.green);
        } else {
            label.text = logIn;
            SetButtonColor(Color.gray);
        }
        return true;
    }

    public override void OnClick_Impl() {
        if (FBManager.IsLoggedIn) {
            FBManager.LogOut();
        } else {
            FBManager.LoginWithReadPermissions(new List<string>() { "public_profile" });
        }
    }
}
