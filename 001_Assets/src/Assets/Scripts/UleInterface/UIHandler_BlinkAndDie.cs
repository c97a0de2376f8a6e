/*
 * Blinks the nearest draw call, found on the owner or an ancestor, and removes the owner from the
 * tree after three seconds.
 */
using UnityEngine;
using Priralin;

public class UIHandler_BlinkAndDie : UIControlHandler
{
    private float timer;
    private const float totalTime = 3f;
    private UIControl_DrawCall drawCall;

    public override bool Update()
    {
        if (drawCall == null) {
            if (owner is UIControl_DrawCall) {
                drawCall = owner as UIControl_DrawCall;
            } else {
                drawCall = owner.FindParent<UIControl_DrawCall>(null);
            }
        }
        
        if (drawCall != null) {
            timer += Time.deltaTime;
            // Shown for the first quarter second of each half second; for example, at 0.6 s the
            // remainder is 0.1, so the control is visible.
            drawCall.visible = (timer % 0.5f < 0.25f);
            if (timer > totalTime) {
                owner.RemoveFromTree();
            }
        }

        return true;
    }
}
