/*
 * Shows yes in green or no in gray according to state, and each click flips state. The label is
 * redrawn on every update.
 */
using UnityEngine;
using Priralin;

/// <summary>A yes/no toggle button; callers read <see cref="state"/>.</summary>
public class UIHandler_TextButtonYesNo : UIHandler_SettingsButton {
    public bool state = false;

    private string yes = UIText.Get("yes");
    private string no = UIText.Get("no");

    public override bool Update() {
        base.Update();
        label.text = state ? yes : no;
        SetButtonColor(state ? UIColor.green : Color.gray);
        return true;
    }

    public override void OnClick_Impl() {
        state = !state;
    }
}
