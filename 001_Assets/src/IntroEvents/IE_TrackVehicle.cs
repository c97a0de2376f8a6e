/*
 * A camera step that follows a vehicle chosen by a callback, moving its target to the vehicle's
 * current position on each Update at zoom 9. It ends when no vehicle is found, when the optional
 * timeout expires, or when the vehicle's state id is not 6, 7 or 17.
 */
using UnityEngine;

public class IE_TrackVehicle : IE_Camera
{
    private DEObject_Vehicle vehicle;
    private PickObjectToFollowFunc func;
    
    public float timeout = -1.0f;
    
    public IE_TrackVehicle(PickObjectToFollowFunc func)
    : base(9.0f, Vector2.zero, 2.0f, true, false) {
        this.func = func;
    }
    
    public override bool Update() {
        if (vehicle == null) {
            vehicle = func();
        }
        if (vehicle == null) return true;
        this.targetPos = vehicle.position2D;
        // The base result is ignored, so tracking continues past the 2 second pan.
        base.Update();
        
        
        if (timeout > 0.0f) {
            timeout -= 0.016666668f;
            if (timeout < 0) return true;
        }
        
        
        if (func() == null || ( vehicle.stateMachine.currentStateId != 6 && vehicle.stateMachine.currentStateId != 7 && vehicle.stateMachine.currentStateId != 17))
        return true;
       
        return false;
    }
    
   
    public delegate DEObject_Vehicle PickObjectToFollowFunc();
    
}
