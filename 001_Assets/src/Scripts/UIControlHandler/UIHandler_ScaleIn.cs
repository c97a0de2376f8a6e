/*
 * Eases the owning drawcall's uniform scale from startScale to endScale over totalTime seconds of
 * unscaled time, and Update returns false once the ease is complete.
 */
using UnityEngine;
using Priralin;

public class UIHandler_ScaleIn : UIControlHandler {

    public float timer;

    //Origin is assumed to be a scale of 1.0.
    public float startScale = 1.5f;
    public float endScale = 1f;

    private UIControl_DrawCall drawCall;
    public float totalTime = 0.25f;

    private void Init() {
        drawCall = owner as UIControl_DrawCall;
        if (drawCall == null) {
            DEDebug.LogError("Couldn't find drawcall!");
        }
    }

    public override bool Update() {
        if (drawCall == null) {
            Init ();
            timer = 0f;
        }

        timer += Time.unscaledDeltaTime;

        float alpha = Mathf.Clamp01(timer / totalTime);
        // Square-root easing front-loads the change: at 0.125 s of 0.25 s, alpha is 0.5, sqrt
        // gives 0.707, and the scale is 1.5 - 0.5 * 0.707, about 1.15.
        float amt = startScale + (endScale - startScale) * Mathf.Sqrt(alpha);

        if (drawCall != null) {
            drawCall.GetGameObject().transform.localScale = new Vector3(amt, amt, amt);
        }

        return alpha < 1.0f;
    }

}
