using UnityEngine;
using Priralin;

/// <summary>TV mode: replays get the automatic camera and a countdown to the next battle.</summary>
public class UIHandler_SettingsButton_TVModeOnOff : UIHandler_SettingsButton {
    public static bool replayModeOn = false;

    private string on = UIText.Get("on");
    private string off = UIText.Get("off");

    public override bool Update() {
        base.Update();
        if (replayModeOn) {
            label.text = on;
            SetButtonColor(UIColor.green);
        } else {
            label.text = off;
            SetButtonColor(Color.gray);
        }
        return true;
    }

    public override void OnClick_Impl() {
        replayModeOn = !replayModeOn;
    }
}
