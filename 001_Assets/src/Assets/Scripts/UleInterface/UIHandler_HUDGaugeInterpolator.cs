/*
 * Animates a HUD meter's number and fill bar toward the targetValue set by UIHandler_HUD. It
 * inherits from UIHandler_HUD but overrides OnAdd and Update, so the base's button wiring and
 * periodic refreshes do not run for it.
 */
using UnityEngine;

public class UIHandler_HUDGaugeInterpolator : UIHandler_HUD
{
    public float targetValue;
    public float currentValue;
    public float maxValue;
    public bool updateGauge = true;

    private Priralin.UIControl_Label label;
    private Priralin.UIControl_Sprite fill;

    public UIHandler_HUDGaugeInterpolator()
    {
    }

    public override void OnAdd()
    {
        // The owner itself is used when it is a label, otherwise its "meterText" descendant.
        label = owner is Priralin.UIControl_Label ? owner as Priralin.UIControl_Label : (owner as Priralin.UIControl_Container).FindControl<Priralin.UIControl_Label>("meterText", true);
        fill = (owner as Priralin.UIControl_Container).FindControl<Priralin.UIControl_Sprite>("fill", true);
    }

    public override bool Update()
    {
        // Once the target is reached, the label and fill are no longer rewritten.
        if (this.currentValue == this.targetValue) {
            return true;
        }
        this.currentValue = UIGroup_ResourceMeters.AnimInterp((int) this.currentValue, (int) this.targetValue, true);
        // AnimInterp works on ints, so the result is snapped within 0.1 to end the animation.
        if (Mathf.Abs((float) (this.currentValue - this.targetValue)) < 0.1f) {
            this.currentValue = this.targetValue;
        }
        if (this.currentValue > 0f) {
            this.label.text = Priralin.UIText.FormatNumber((int) this.currentValue);
        } else {
            this.label.text = "0";
        }
        if (this.updateGauge && (fill != null)) {
            float num = 0f;
            if (this.maxValue > 0f) {
                num = this.currentValue / this.maxValue;
            }
            // Maps 0..max onto 10%..100% width; for example, 500 of 1000 gives 0.55, or "55%,
            // 100%". A maxValue of 0 leaves it at 10%.
            num = 0.1f + (0.9f * num);
            string str = (num * 100f) + "%, 100%";
            fill.MakeInfoUnique().size = str;
            fill.Realign();
        }
        return true;
    }
}
