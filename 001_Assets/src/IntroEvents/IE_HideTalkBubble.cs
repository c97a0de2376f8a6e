/*
 * Fades out any visible talk bubble and finishes immediately.
 */
using UnityEngine;

public class IE_HideTalkBubble : IntroEvent
{
    public override bool Update() {
        IntroEvent.HideTalkBubble();
        return true;
    }
}
