/*
 * Shows the time left until the date stored in the label's metadata. It counts from server time
 * when available and local time otherwise, and clamps the result to zero once that date has
 * passed.
 */
using UnityEngine;
using Priralin;
using System;

public class UIHandler_CountdownTimerText : UIControlHandler
{
    public override bool Update()
    {
        var txt = owner as UIControl_Label;
        if (txt != null)
        {
            var now = ServerTime.hasTime ? DE.serverNow : DateTime.Now;

            TimeSpan remain = TimeSpan.Zero;
            // The metadata is parsed every frame with DateTime.Parse, which throws if it is null
            // or not a valid date.
            var cDT = DateTime.Parse(owner.info.metadata);

            if (cDT > now)
            {
                remain = cDT.Subtract(now);
            }

            txt.text = RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(remain, true);
        }

        return true;
    }
}
