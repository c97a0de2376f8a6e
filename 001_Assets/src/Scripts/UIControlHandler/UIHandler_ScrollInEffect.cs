/*
 * Slides the owner drawcall, or its nearest drawcall ancestor, from one screen height away on y
 * back to its captured position over half a second of unscaled time, using a cubic ease-out, and
 * returns false once it lands.
 */
using UnityEngine;
using Priralin;

public class UIHandler_ScrollInEffect : UIControlHandler {

    private UIControl_DrawCall drawCall;

    private float timer;
    private const float totalTime = 0.5f;

    private Vector2 originalPosition;
    private Vector2 initialPosition;

    public override bool Update() {
        if (drawCall == null) {
            if (owner is UIControl_DrawCall) {
                drawCall = owner as UIControl_DrawCall;
            } else {
                drawCall = owner.FindParent<UIControl_DrawCall>();
            }
            // A drawcall without a GameObject is discarded so the search repeats next frame,
            // before any position is captured or moved.
            if (drawCall != null && drawCall.GetGameObject() == null) {
                drawCall = null;
            }

            if (drawCall != null) {
                originalPosition = drawCall.position;
                initialPosition = drawCall.position + new Vector2 (0, Screen.height);
                drawCall.position = initialPosition;
            }
        }

        if (drawCall != null) {
            timer += Time.unscaledDeltaTime;
            if (timer < totalTime) {
                float invProgress = 1f - (timer / totalTime);
                // Cubic ease-out: at 0.25 s, invProgress is 0.5, so progress is 1 - 0.125 = 0.875.
                SetScrollPercentage (1f - invProgress * invProgress * invProgress);
                return true;
            } else {
                SetScrollPercentage (1f);
                return false;
            }
        }
        // Returning true while no drawcall is found keeps the handler alive so the search runs
        // again.
        return true;
    }

    private void SetScrollPercentage(float alpha) {
        if (drawCall != null && drawCall.GetGameObject() != null) {
            drawCall.position = initialPosition + (originalPosition - initialPosition) * alpha;
        }
    }
}
