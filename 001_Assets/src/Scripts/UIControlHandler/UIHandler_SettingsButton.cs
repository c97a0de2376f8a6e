/*
 * Settings toggle buttons: each Update reads the current setting, shows the localized on or off
 * text, and tints the "button_background" sprite green or gray, while OnClick_Impl flips the
 * setting. The alarm toggle stores 0 or 1 in a player pref, and the audio toggles switch a named
 * group's volume between 0 and 1.
 */
using UnityEngine;
using Priralin;

public class UIHandler_SettingsButton : UIButtonClickHandler {
    /// <summary>
    /// Starting at black makes the first green or gray call always apply the tint.
    /// </summary>
    private Color previousColor = Color.black;

    protected void SetButtonColor(Color c) {
        // Skipping unchanged colors avoids copying the sprite info and flagging the drawcall as
        // changed on every frame.
        if (previousColor != c) {
            UIControl_Sprite bg = (owner as UIControl_Container).FindControl<UIControl_Sprite>("button_background", true);
            bg.MakeInfoUnique().SetColor(c);
            bg.DrawCallChanged();
            previousColor = c;
        }
    }

    protected UIControl_Label label {
        get {return (owner as UIControl_Container).FindControl<UIControl_Label>(true);} 
    }
}

public class UIHandler_SettingsButton_Alarms : UIHandler_SettingsButton {
	private string on = UIText.Get("on");
	private string off = UIText.Get("off");
	
	public override bool Update() {
		base.Update();
		if (PlayerPrefs.GetInt("WPAllowAlarms", 0) == 1) {
			label.text = on;
            SetButtonColor(UIColor.green);
		} else {
			label.text = off;
			SetButtonColor(Color.gray);
		}
		return true;
	}
	
    public override void OnClick_Impl() {
    	// Adding one modulo 2 flips 0 to 1 and 1 to 0, and a missing key counts as 0.
    	PlayerPrefs.SetInt("WPAllowAlarms", (PlayerPrefs.GetInt("WPAllowAlarms", 0) + 1) % 2);
    }
}
	
	
public class UIHandler_SettingsButton_Audio : UIHandler_SettingsButton {
    protected string audioGroupName = "music";

	private string on = UIText.Get("on");
	private string off = UIText.Get("off");
    
    public override bool Update() {
        base.Update();
        AudioChannelGroup group = AudioManager.FindGroup(audioGroupName);
        if (group.volume > 0f) {
            label.text = on;
            SetButtonColor(UIColor.green);
        } else {
            label.text = off;
            SetButtonColor(Color.gray);
        }
        return true;
    }
    
    public override void OnClick_Impl() {
        AudioChannelGroup group = AudioManager.FindGroup(audioGroupName);
        // Any positive volume counts as on, so 0.4 toggles to 0 and then back to a full 1.
        group.volume = group.volume > 0f ? 0f : 1f;
    }
}



public class UIHandler_SettingsButton_Audio_MusicOnOff : UIHandler_SettingsButton_Audio {
    public UIHandler_SettingsButton_Audio_MusicOnOff() {
        audioGroupName = "music";
    }
}

public class UIHandler_SettingsButton_Audio_SfxOnOff : UIHandler_SettingsButton_Audio {
    public UIHandler_SettingsButton_Audio_SfxOnOff() {
        audioGroupName = "ui";
    }
    
    public override void OnClick_Impl() {
        base.OnClick_Impl();
        // The "game" group copies the just-toggled "ui" volume, so this one button switches both
        // groups together.
        AudioChannelGroup group = AudioManager.FindGroup("game");
        group.volume = AudioManager.FindGroup("ui").volume;
    }
}
