/*
 * Slides a draw call horizontally off screen over 0.12 s of unscaled time. It returns false once
 * the slide finishes. Subclasses choose the direction through CalcOffset.
 */
using Priralin;

public class UIHandler_SlideOut : UIControlHandler
{
    UIControl_DrawCall drawCall;
    float timer;
    const float totalTime = 0.12f;
    bool toLeft = true;

    public UIHandler_SlideOut(bool toLeft = true)
    {
        this.toLeft = toLeft;
    }

    public override bool Update()
    {
        // The owner itself is used if it is a draw call, otherwise its nearest draw-call parent.
        // Until one is found, Update keeps returning true and does not advance the timer.
        if (this.drawCall == null)
        {
            if (this.owner is UIControl_DrawCall) this.drawCall = owner as UIControl_DrawCall;
            else this.drawCall = owner.FindParent<UIControl_DrawCall>();
        }

        if (this.drawCall != null)
        {
            // Unscaled time keeps the slide running at normal speed when the game's time scale
            // changes.
            timer += UnityEngine.Time.unscaledDeltaTime;
            if (timer < totalTime)
            {
                SetAnimationPercentage(timer / totalTime);
                return true;
            }
            else
            {
                SetAnimationPercentage(1f);
                // The last frame is forced to exactly 1 so the panel ends fully off screen,
                // whatever the frame timing.
                return false;
            }
        }

        return true;
    }

    void SetAnimationPercentage(float t)
    {
        if (this.drawCall != null)
        {
            // Linear progress is eased between 0 and 1, then turned into a percentage offset such
            // as "-100%,0" at the end of a leftward slide.
            t = DEMath.SInterpolate(0f, 1f, t);
            this.drawCall.MakeInfoUnique().offset = CalcOffset(t) + "%,0";
            this.drawCall.SetPositionFromInfo(this.drawCall.info);
        }
    }

    /// <summary>
    /// toLeft negates the offset, so t = 1 gives −100 for left and 100 for right.
    /// </summary>
    protected virtual float CalcOffset(float t)
    {
        return (toLeft ? -t : t) * 100f;
    }
}

/// <summary>
/// Passes true to the base, but its CalcOffset ignores toLeft and always returns a positive,
/// rightward offset.
/// </summary>
public class UIHandler_SlideOut_ToRight : UIHandler_SlideOut
{
    public UIHandler_SlideOut_ToRight() : base (true)
    {
    }

    protected override float CalcOffset(float t)
    {
        return t * 100f;
    }
}
