/*
 * Shows one banner message at a time. CreateMessage adds a "battle_message" container only when
 * none exists. Update slides the owner's offset in from 100% over 0.15 s, holds it at zero until
 * 0.6 s, slides it out the opposite way, and removes the control after 3 s of scaled time.
 */
using UnityEngine;
using Priralin;

public class UIHandler_ScrollingMessage : UIControlHandler {
    public float timer;
    const float interval = 0.15f;
    public override bool Update() {
        timer += Time.deltaTime;
        if (timer < interval) {
            // At 0.075 s, the offset is 100 - 50, which is "50%,0".
            owner.MakeInfoUnique().offset = 100.0f - (timer / interval * 100.0f) + "%,0";
        } else if (timer < 0.6f) {
            owner.MakeInfoUnique().offset = "0,0";
        } else {
            // This is not clamped, so the offset keeps going negative: -100% at 0.75 s, then
            // further until removal.
            owner.MakeInfoUnique().offset = (timer - 0.6f) / interval * -100.0f + "%,0";
        }
        owner.Realign();
        if (timer > 3f) {
            owner.RemoveFromTree();
        }
        return true;
    }

    public static void CreateMessage(string text) {
    	CreateMessage(text, Color.white);
    }
    
    public static void CreateMessage(string text, Color c) {
        if (Game.uiSafeArea.FindControl<UIControl_Container>("battle_message", true) == null) {
            UIControl_Container container = (Game.uiSafeArea.Add(UISystem.CreateControl<UIControl_Container>("battle_message")) as UIControl_Container);
            container.FindControl<UIControl_Label>(true).text = text;
            container.FindControl<UIControl_Label>(true).MakeInfoUnique().SetColor(c);
        }
    }
}
