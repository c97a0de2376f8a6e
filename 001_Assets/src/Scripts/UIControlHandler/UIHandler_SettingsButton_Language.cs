/*
 * Shows the current language name in green; each click switches to the next language in
 * DELanguageSetting's cycle.
 */
using UnityEngine;
using Priralin;

public class UIHandler_SettingsButton_Language : UIHandler_SettingsButton {
    public override bool Update() {
        base.Update();
        label.text = DELanguageSetting.CurrentLanguageNiceName();
        SetButtonColor(UIColor.green);
        return true;
    }

    public override void OnClick_Impl() {
        DELanguageSetting.CycleLanguages();
    }
}
