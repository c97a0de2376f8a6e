/*
 * Shows the time left until the shared endingTime on the owning label, counting against server
 * time when it is known.
 */
using UnityEngine;
using Priralin;
using System;

public class UIHandler_TournamentCountdown : UIControlHandler
{
    public static DateTime endingTime = DateTime.MinValue;

    public override bool Update()
    {
        var txt = owner as UIControl_Label;
        if (txt != null)
        {
            // Falls back to the device clock before server time is available.
            var now = ServerTime.hasTime ? DE.serverNow : DateTime.Now;

            TimeSpan remain = TimeSpan.Zero;
            // Once the end has passed, zero is shown rather than a negative span.
            if (endingTime > now)
            {
                remain = endingTime.Subtract(now);
            }

            txt.text = RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(remain, true);
        }

        return true;
    }
}
