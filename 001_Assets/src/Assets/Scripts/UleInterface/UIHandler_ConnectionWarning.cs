/*
 * Blinks its draw call on a one-second cycle while a connection warning is wanted. It removes the
 * draw call once a server connection exists and both warning flags are off.
 */
using UnityEngine;
using Priralin;

public class UIHandler_ConnectionWarning : UIControlHandler
{
    private float timer;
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
            // Shown for the first half of each second.
            drawCall.visible = (timer % 1f < 0.5f);
        }

        // With no serverConnection the handler keeps blinking; after removal it returns false.
        if (Game.serverConnection != null && !Game.serverConnection.showConnectionWarning && !UIGroupState.showConnectionWarningIndicator) {
            drawCall.RemoveFromTree();
            return false;
        }

        return true;
    }
}
