/*
 * Plays a sound on click, using the control's metadata as the clip id, or "ui_button_click" when
 * the metadata is null.
 */
using UnityEngine;
using Priralin;

public class UIHandler_ButtonClickSound : UIControlHandler
{
	public string audioClipId { get { if( owner.info.metadata != null ) { return owner.info.metadata; } return "ui_button_click"; } }
			
	public override void OnClick()
	{
		AudioManager.Play( audioClipId );
	}
}
