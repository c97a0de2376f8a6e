/*
 * Slides the owning drawcall down by one screen height over 0.35 seconds, then removes the owner
 * from its parent. The first Update records the start and end positions; later updates move it
 * linearly and return false when finished.
 */
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class UIHandler_ScrollOutAndDie : UIControlHandler {
    private UIControl_DrawCall drawCall;
    
    private float timer; 
    private const float totalTime = 0.35f;
    
    private Vector2 targetPosition;
    private Vector2 initialPosition;
    
    public override bool Update() {
        if (drawCall == null) {
        	drawCall = owner as UIControl_DrawCall;
        	if (drawCall == null) {
   				// Returns false when the owner is not a drawcall.
   				DEDebug.LogError("Not attached to a drawcall");
   				return false;
   			}
            timer = 0f;
            // For example, at y=100 on a 1080-pixel-high screen, the target y is -980.
            targetPosition = drawCall.position + new Vector2 (0, Screen.height * -1);
            initialPosition = drawCall.position;
            drawCall.position = initialPosition;
        }
        
        if (drawCall != null) {
            // Uses unscaled time, so the slide still runs when the time scale is zero.
            timer += Time.unscaledDeltaTime;
            if (timer < totalTime) {
                SetScrollPercentage (timer / totalTime);
                return true;
            } else {
                // Snaps to the exact target before removal, since the timer usually passes
                // totalTime by a fraction of a frame.
                SetScrollPercentage (1.0f);
                Die ();
                return false;
            }
        }
        return true;
    }

    private void Die() {
        if (owner != null && owner.parent != null) {
            if (owner is UIControl_Container) {
                ((UIControl_Container)owner).RemoveAll();
            }
            owner.parent.Remove(owner);
        }
    }

    private void SetScrollPercentage(float alpha) {
        if (drawCall != null && drawCall.GetGameObject() != null) {
            // Linear interpolation; alpha 0.5 puts the drawcall halfway.
            drawCall.position = initialPosition + (targetPosition - initialPosition) * alpha; 
        }
    }    
}
