/*
 * Fades the owner's colour alpha as a brief flash when its parent button is pressed. The flash
 * eases back out afterwards.
 */
using Priralin;
using UnityEngine;

public class UIHandler_HighlightWhenButtonPressed : UIControlHandler
{
    UIControl_Button button;
    public float lastAlpha;
    public float timer;
    public float interpolationCountdown;

    public override bool Update()
    {
        if(button == null)
            button = owner.FindParent<UIControl_Button>();

        if (button != null)
        {
            float targetAlpha = 0.0f;

            // Holding the button gives a target of 1 for the first 0.08 s, then 0. Releasing it
            // resets the timer so the next press flashes again.
            if (button.IsPressed())
            {
                targetAlpha = 1.0f;
                timer += Time.deltaTime;
                if (timer > 0.08f)
                    targetAlpha = 0.0f;
            }
            else
            {
                timer = 0.0f;
            }

            // Each frame alpha moves 20% of the way to the target: 0, 0.2, 0.36, and so on. While
            // interpolationCountdown is positive, it is held at 1 and the countdown is reduced.
            if (interpolationCountdown <= 0.0f)
                targetAlpha = lastAlpha + (targetAlpha - lastAlpha) * 0.2f;
            else
            {
                interpolationCountdown -= Time.deltaTime;
                targetAlpha = 1.0f;
            }

            // The colour is written, and the draw call flagged, only when alpha changes by more
            // than 0.0001. This stops repeated updates once the fade has settled.
            if (DEMath.Abs(targetAlpha - lastAlpha) > 0.0001f)
            {
                owner.MakeInfoUnique().SetColor(new Color(1f,1f,1f, targetAlpha));
                owner.DrawCallChanged();
                lastAlpha = targetAlpha;
            }
        }
        return true;
    }
}
