/*
 * A full-screen rewards view that follows UIGroupState.rewardsScreen. Show adds the
 * "rewards_screen" container with interaction priority 5, and Escape clears the flag so
 * ShouldBeVisible turns false. While visible, Update keeps the party track playing and remembers
 * its position. Shutdown also reactivates the game camera; Hide does not.
 */
using Priralin;
using UnityEngine;

public class UIGroup_RewardsScreen : UIGroup {
	protected UIControl_Container container;
	float lastPartyMusicTime;
	public override void Shutdown () {
		if (container != null) {
			Map.gameCamera.SetActive (true);
			container.RemoveFromTree ();
			container = null;
		}
	}
	public override bool IsVisible () {
		return container != null;
	}
	public override bool ShouldBeVisible () {
		return UIGroupState.rewardsScreen;
	}
	public override void Hide () {
		if (container != null) {
			container.RemoveFromTree ();
			container = null;
		}
	}
	public override void Show () {
		if (container != null)
			return;
		
		container = UISystem.CreateControl <UIControl_Container> ("rewards_screen");
		container.MakeInfoUnique ().interactionPriority = 5;
		Game.uiSafeArea.Add (container);
	}
	public override void Update () {
		base.Update ();
		if (IsVisible ()) {
			// Escape closes the screen only when no popup is open and no
			// "rewards_screen_wait_for_multiple" control is on screen.
			if (Input.GetKeyUp (KeyCode.Escape) && PopupWindows.CountOpenWindows () == 0 && Game.uiSafeArea.FindControl <UIControl_Container> ("rewards_screen_wait_for_multiple", true) == null) {
				AudioManager.Play ("ui_button_click");
				UIGroupState.rewardsScreen = false;
			} else if (IsVisible ()) {
				bool partyMusicPlaying = true;
				AudioChannelGroup group = AudioManager.FindGroup ("music");
				// partyMusicPlaying stays true only when none of the three reward jingles or the
				// party track is playing on any music channel. In that case the party track is
				// started and moved to lastPartyMusicTime.
				for (int i = 0; i < group.channelCount; i++) {
					if (group.GetChannelByIndex (i).isPlaying) {
						AudioClipInfo clipInfo = group.GetChannelByIndex (i).clipInfo;
						if (clipInfo.id == "music_reward_jingle_0" || clipInfo.id == "music_reward_jingle_1" || clipInfo.id == "music_reward_jingle_2" || clipInfo.id == "music_party") {
							partyMusicPlaying = false;
							break;
						}
					}
				}
				AudioChannel ch = null;
				if (partyMusicPlaying) {
					int handle = AudioManager.Play ("music_party");
					ch = AudioManager.GetChannelByHandler (handle);
					if (ch != null) {
						ch.time = lastPartyMusicTime;
					}
				}
				// The position is recorded every frame while the track plays, so a later restart
				// resumes from the same point.
				ch = group.FindFirstChannelPlaying ("music_party");
				if (ch != null) {
					lastPartyMusicTime = ch.time;
				}
			}
		}
	}
}
