/*
 * Finishes after the given number of seconds, counted as 1/60 s per Update; for example, 1.0 takes
 * about 60 updates.
 */
using UnityEngine;

public class IE_Wait : IntroEvent
{
    private float time;
    
    public IE_Wait(float time) {
        this.time = time;
    }
    
    public override bool Update() {
        time -= 0.016666668f;
        return time <= 0;
    }
}
