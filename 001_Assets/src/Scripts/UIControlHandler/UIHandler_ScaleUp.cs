/*
 * Grows the owning drawcall's uniform scale each frame by speed units per unscaled second, with no
 * upper limit.
 */
using UnityEngine;
using Priralin;

public class UIHandler_ScaleUp : UIControlHandler {
    private UIControl_DrawCall drawCall;
    public float speed = 2.0f;
    
    private void Init() {
        drawCall = owner as UIControl_DrawCall;
        if (drawCall == null) {
            DEDebug.LogError("Couldn't find drawcall!");
        }
    }
    
    public override bool Update() {
    	if (drawCall == null) {
    		Init();
    	}
        
        if (drawCall != null && drawCall.hasGameObject) { 
	        // Only the x component is read, so the result is uniform. At speed 2 and a 0.016 s
	        // frame, the scale grows by 0.032.
	        float amt = drawCall.GetGameObject().transform.localScale.x;
	        float change = Time.unscaledDeltaTime * speed;
	        amt += change;
	        drawCall.GetGameObject().transform.localScale = new Vector3(amt, amt, amt);
        }
        return true;
    }
}
