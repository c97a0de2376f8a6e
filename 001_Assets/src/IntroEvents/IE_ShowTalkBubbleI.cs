/*
 * A talk bubble step that stays open until the player releases the primary mouse button or an
 * auto-hide time runs out, both counted in 1/60 s ticks. Release of the button is ignored for the
 * first 0.1 s, which is about 6 updates.
 */
using UnityEngine;
using Priralin;

public class IE_ShowTalkBubbleI : IE_ShowTalkBubble
{
    private float autoHideTime;
    private bool displayed;
    private bool allowTappingWithPopUpsOpen = false;
    /// <summary>
    /// Taps are also ignored while a popup window is open, unless allowTappingWithPopUpsOpen is
    /// set.
    /// </summary>
    private float allowSkipTime = 0.1f;
    
    public IE_ShowTalkBubbleI(string textId, float autoHideTime=2.0f, bool allowTappingWithPopUpsOpen=false) : base(textId) {
        this.autoHideTime = autoHideTime;
        displayed = false;
        this.allowTappingWithPopUpsOpen = allowTappingWithPopUpsOpen;
    }
    
    public override bool Update() {
        if (!displayed) {
            IntroEvent.ShowTalkBubble(textId);
            displayed = true;
        }
        allowSkipTime -= 0.016666668f;
        if (allowSkipTime < 0) {
            // Adds the tap-to-continue hint only once, and only when the bubble's inner text
            // container exists.
            if (Game.uiSafeArea.FindControl<UIControl>("tapToContinueText") == null && Game.uiSafeArea.FindControl<UIControl_Container>("innerTextDrawCall") != null) {
                UIControl_DrawCall tcs = UISystem.CreateControl<UIControl_DrawCall>("tapToContinueText");
                Game.uiSafeArea.FindControl<UIControl_Container>("innerTextDrawCall").Add(tcs);
            }
            if (Input.GetMouseButtonUp(0)) {
                if (allowTappingWithPopUpsOpen || Game.uiSafeArea.FindControl<UIControl_Container>("popUpWindow") == null) {
                    IntroEvent.HideTalkBubble();
                    AudioManager.Play("ui_tutorial_skip_text");
                    return true;
                }
            }
        }

        // This countdown keeps running while the step waits for a tap, so with the default of 2.0
        // the bubble closes by itself after about 120 updates.
        autoHideTime -= 0.016666668f;
        if (autoHideTime <= 0) {
            IntroEvent.HideTalkBubble();
            return true;
        }
        return false;
    }
}
