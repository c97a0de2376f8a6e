/*
 * Builds the options pop-up and shows it. A container is made from the "optionsContents" template,
 * and each named row's button gets a click handler. Rows that do not apply are removed from the
 * tree. Only then is the container wrapped in a pop-up window and added to the safe-area UI root.
 * The quality button and SetQualityLabel share the PlayerPrefs key "DEQualitySetting": the button
 * advances the stored level, and the label reads that level back. The click handler captures the
 * settings container, so the label can be refreshed while the window stays open.
 */
using UnityEngine;
using System;
using Priralin;

public static class PopupWindow_Options
{	
	public static void Display()
	{
		UIControl_Container settings = UISystem.CreateControl<UIControl_Container>("optionsContents");
		
		// PopupWindow_Referrals.Display closes all pop-up windows first, so choosing this row
		// replaces the options window.
		settings.FindControl<UIControl_Container>("btn_referrals").FindControl<UIControl_Button>().AddHandler(null, (owner) =>{PopupWindow_Referrals.Display();});
		// The background's info is made unique before the colour change, the same step these
		// windows take before editing an info field, so only this row turns yellow.
		settings.FindControl<UIControl_Container>("btn_referrals").FindControl<UIControl_NineSlice>("button_background").MakeInfoUnique().SetColor(Color.yellow);
		
		settings.FindControl<UIControl_Container>("btn_music").FindControl<UIControl_Button>().AddHandler(new UIHandler_SettingsButton_Audio_MusicOnOff());
		settings.FindControl<UIControl_Container>("btn_sfx").FindControl<UIControl_Button>().AddHandler(new UIHandler_SettingsButton_Audio_SfxOnOff());
		settings.FindControl<UIControl_Container>("btn_tvmode").FindControl<UIControl_Button>().AddHandler(new UIHandler_SettingsButton_TVModeOnOff());
		settings.FindControl<UIControl_Container>("btn_onlineindicator").FindControl<UIControl_Button>().AddHandler(new UIHandler_SettingsButton_OnlineIndicator());
		
		// The alarms row is removed in every case, so it never appears.
		settings.FindControl<UIControl_Container>("option_alarms").RemoveFromTree();
		
		// When Game.isMimemexVersion is true, the whole language row is dropped. Otherwise only
		// its button is wired.
		if(Game.isMimemexVersion)
		{
			settings.FindControl<UIControl_Container>("language").RemoveFromTree();
		}
		else
		{
			settings.FindControl<UIControl_Container>("btn_language").FindControl<UIControl_Button>().AddHandler(new UIHandler_SettingsButton_Language());
		}
		
		settings.FindControl<UIControl_Container>("btn_facebook").FindControl<UIControl_Button>().AddHandler(new UIHandler_SettingsButton_FacebookLogin());
		
		settings.FindControl<UIControl_Container>("btn_fake_id").FindControl<UIControl_Button>("inner_button").AddHandler(new UIHandler_SettingsButton_FakeId());
		settings.FindControl<UIControl_Container>("btn_support").FindControl<UIControl_Button>("inner_button").AddHandler(new UIButtonClickHandler_EmailSupport());
		
		settings.FindControl<UIControl_Container>("btn_facebook_like").FindControl<UIControl_Button>("inner_button").AddHandler(new UIHandler_SettingsButton_FacebookLike());
		settings.FindControl<UIControl_Container>("btn_facebook_like_belvabex").FindControl<UIControl_Button>("inner_button").AddHandler(new UIHandler_SettingsButton_FacebookLike_BelvaBex());
		settings.FindControl<UIControl_Container>("btn_discord").FindControl<UIControl_Button>("inner_button").AddHandler(new UIHandler_SettingsButton_JoinDiscord());
		settings.FindControl<UIControl_Container>("btn_privacy").FindControl<UIControl_Button>("inner_button").AddHandler(null,delegate(UIControl a){Application.OpenURL("http://www.game.example/?page_id=36");});
		settings.FindControl<UIControl_Container>("btn_forums").FindControl<UIControl_Button>("inner_button").AddHandler(null,delegate(UIControl a){Application.OpenURL("http://www.forums.example/");});
		// The current pop-up window under "popUpWindow" starts its closing animation before the
		// device link window is opened in its place.
		settings.FindControl<UIControl_Container>("btn_devicelink").FindControl<UIControl_Button>("inner_button").AddHandler(null,delegate(UIControl a){
			Game.uiSafeArea.FindControl<UIControl_Container>("popUpWindow").FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(true);
			PopupWindow_DeviceLink.Display();
		});
		
		
		
		// On the listed Windows Store and iOS platforms the quality row is removed. Everywhere
		// else the button is wired and the label is set once now, so it is correct before the
		// first click.
		if((Application.platform == RuntimePlatform.WSAPlayerX64) || (Application.platform == RuntimePlatform.WSAPlayerX86) || (Application.platform == RuntimePlatform.IPhonePlayer))
			settings.FindControl<UIControl_Container>("quality_settings").RemoveFromTree();
		else
		{
			settings.FindControl<UIControl_Container>("btn_quality").FindControl<UIControl_Button>("inner_button").AddHandler(null,delegate(UIControl a){
				// A missing key reads as 0. The level cycles 0, 1, 2, 0: for example, a stored 2
				// becomes (2 + 1) % 3 = 0. The new level is saved before AutoSetup runs and before
				// the label is refreshed.
				int currentQualityLevel = PlayerPrefs.GetInt ("DEQualitySetting", 0);
				currentQualityLevel = (currentQualityLevel + 1) % 3;
				PlayerPrefs.SetInt ("DEQualitySetting", currentQualityLevel);
				DEQualitySettings.AutoSetup ();
				
				SetQualityLabel(settings);
			});
			
			SetQualityLabel(settings);
		}
		
		// The blocked-list row stays only when the home town has at least one muted entry.
		// Clicking it closes every pop-up, including this one, before the blocked list opens.
		if(Game.lastKnownHomeTown.chatMutedList == null || Game.lastKnownHomeTown.chatMutedList.Count() == 0)
			settings.FindControl<UIControl_Container> ("blocked_list").RemoveFromTree ();
		else
		settings.FindControl<UIControl_Container>("btn_blockedlist").FindControl<UIControl_Button>().AddHandler(null,delegate(UIControl cw){
			PopupWindows.CloseAllPopUpWindows ();
			PopupWindow_BlockedList.Display ();
		});
		
		
		// The window is built last, after every row has been wired or removed, with the localized
		// "options" text as its title.
		Game.uiSafeArea.Add<UIControl_Container>(PopupWindows.CreatePopUpWindowWithContents(UIText.Get("options"),100,100,settings,null,false,30,-1048,0,true,true,null,true));
	}
	
	/// <summary>
	/// Maps the stored level to a text id: 0 gives quality_low and 1 gives quality_medium. Any
	/// other value, including 2, gives quality_high. An unset key reads as 0, so it shows low.
	/// </summary>
	private static void SetQualityLabel(UIControl_Container settings)
	{
		string quality = "quality_high";
		
		int currentQualityLevel = PlayerPrefs.GetInt ("DEQualitySetting", 0);
		if(currentQualityLevel == 0)
			quality = "quality_low";
		if(currentQualityLevel == 1)
			quality = "quality_medium";
		
		settings.FindControl<UIControl_Container>("btn_quality").SetTextInChildLabels(UIText.Get(quality));
	}
}
