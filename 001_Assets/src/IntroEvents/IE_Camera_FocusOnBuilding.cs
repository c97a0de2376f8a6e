/*
 * A camera step that pans to a building chosen once by a callback, at zoom 8.86 over 2 seconds
 * with smoothed easing and no tap-to-skip.
 */
using UnityEngine;

public class IE_Camera_FocusOnBuilding : IE_Camera
{
    private DEObject_Structure building;
    private PickBuildingFunc func;
    
    public IE_Camera_FocusOnBuilding(PickBuildingFunc func)
    : base(8.86f, Vector2.zero, 2.0f, true, false) {
        this.func = func;
    }
    
    public override bool Update() {
        if (building == null) {
            building = func();
        }
        this.targetPos = building.position2D;
        
        return base.Update();
    }
    
    
    public delegate DEObject_Structure PickBuildingFunc();
}
