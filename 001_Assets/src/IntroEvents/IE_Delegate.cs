/*
 * Polls a caller-supplied predicate on each Update until it returns true, or until an optional
 * timeout runs out.
 */
using UnityEngine;

public class IE_Delegate : IntroEvent
{

    
    public delegate bool Action();
    
    private Action action;
    private float timeOut = -1.0f;
    
    
    public IE_Delegate(Action action, float timeOut=-1.0f) {
        this.timeOut = timeOut;
        this.action = action;
        if (action == null) DEDebug.LogError("action is null");
    }
    
    public override bool Update() {
        // A timeOut of zero or below means there is no limit; otherwise the timeout counts down in
        // 1/60 s ticks.
        if (timeOut > 0.0f) {
            timeOut -= 0.016666668f;
            if (timeOut <= 0) return true;
        }
        return action();
    }
}
