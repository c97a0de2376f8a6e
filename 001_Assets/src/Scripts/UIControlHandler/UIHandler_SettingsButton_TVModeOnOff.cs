using UnityEngine;
using Priralin;

/// <summary>TV mode: replays get the automatic camera and a countdown to the next battle. Kept in PlayerPrefs, as the other settings are.</summary>
public class UIHandler_SettingsButton_TVModeOnOff : UIHandler_SettingsButton {
    public static bool replayModeOn {
        get { return PlayerPrefs.GetInt("TVModeOn", 0) == 1; }
        set { PlayerPrefs.SetInt("TVModeOn", value ? 1 : 0); }
    }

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
