/**
 *   Concrete class for a UIControlHandler to scale the visible descendents of
 *   this drawcall's segment down to invisible in a set amount of time,
 *   and then deallocate (delete) the containing segment afterwards.
 */

using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class UIHandler_ScaleDownAndDie : UIControlHandler {

    private List<UIControl_DrawCall> drawCalls;

    protected float timer;
    public float totalTime = 0.18f;

    public int waitFrames = 0;

    public override bool Update() {
        if (waitFrames > 0) {
            waitFrames--;
            return true;
        }
        if (drawCalls == null) {
            UIControl_Container owContainer = owner as UIControl_Container;
            if (owContainer != null) {
                drawCalls = owContainer.FindControls<UIControl_DrawCall>();
            }
            if (drawCalls != null && drawCalls.Count == 0) {
                // No drawcalls, we managed to scale down before the drawcalls were up, just kill it immediately.
                Die();
                return false;
            }
            timer = 0f;
        }
        if (drawCalls != null) {
            timer += Time.unscaledDeltaTime;

            float scale = 0f;

            if (timer < totalTime) {
                scale = (1f) - (timer / totalTime);
            } else {
                scale = 0f;
            }

            for (int i = 0; i < drawCalls.Count; ++i) {
                UIControl_DrawCall drawCall = drawCalls[i];
                SetScale(drawCall, scale);

            }

            if (scale <= 0f) {
                // We've scaled down, so we can die now.
                Die();
            }
        } else {
            Die();
        }

        return true;
    }

    private void Die() {
        if (owner != null && owner.parent != null) {
            if (owner is UIControl_Container) {
                ((UIControl_Container)owner).RemoveAll();
            }
            owner.parent.Remove(owner);
            drawCalls = null;
            owner = null;
        }
    }
    private void SetScale(UIControl_DrawCall drawCall, float scale) {
        drawCall.GetGameObject().transform.localScale = new Vector3(scale, scale, scale);
    }
}




public class UIHandler_ScaleDownAndDie_Slow : UIHandler_ScaleDownAndDie {
    public UIHandler_ScaleDownAndDie_Slow() {
        waitFrames = 15;
    }
}

public class UIHandler_ScaleDownAndDie_Slower : UIHandler_ScaleDownAndDie {
    public UIHandler_ScaleDownAndDie_Slower() {
        waitFrames = 120;
    }
}
