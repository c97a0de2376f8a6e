/**
 *   Concrete class for a UIControlHandler to rotate a given drawcall.
 *
 *   Drawcall to be rotated is the owner, or the parent segment
 *   will be searched for it otherwise.
 *
 *   The axis about which the rotation occurs can also be set.
 */

using System;
using UnityEngine;
using Priralin;

public class UIHandler_Rotator : UIControlHandler { 
    
    // Values for adjusting rotation.
    private UIControl_DrawCall drawCall;
    public float speed = 2.0f;
    public Vector3 axis = Vector3.back;
    private bool initialised = false;
    
    private void Init() {
        if (owner.info.metadata != null) {
            if (owner.info.metadata.Contains("left_slow")) {
                    speed = -0.03f;
            }
            if (owner.info.metadata.Contains("right_slow")) {
                    speed = 0.03f;
            }
            if (owner.info.metadata.Contains("stop")) {
                speed = 0f;
            }
        }
    }

    public override bool Update() {

        if (!initialised) {
            Init ();
            initialised = true;
        }

        // If the handler hasn't searched for its drawcall up the hierarchy yet, do it now.
        if (drawCall == null) {
            if (owner is UIControl_DrawCall) {
                drawCall = owner as UIControl_DrawCall;
            } else {
                drawCall = owner.FindParent<UIControl_DrawCall>();
            }
        }

        // If we have a drawcall then have it rotate.
        if (drawCall != null && drawCall.GetGameObject() != null) {
                drawCall.GetGameObject().transform.Rotate(axis, speed);
        }

        return base.Update();
    }

}
