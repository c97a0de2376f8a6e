/*
 * A propeller airplane that, in demo mode, fades out its engine sound and removes itself once
 * updateCount from the air base passes 500.
 */
using UnityEngine;
using Priralin;

public abstract class DEObject_Unit_Air_Airplane_Propeller : DEObject_Unit_Air_Airplane
{
    public bool demoMode = false;

    protected DEObject_Unit_Air_Airplane_Propeller()
    {
    }

    public override void Update()
    {
        base.Update();
        this.Update_EngineSound();
    }

    protected void Update_EngineSound()
    {
        if (demoMode && this.updateCount > 500)
        {
            var ren = renderObject as RenderObject_Airplane;
            if (ren != null)
                ren.FadeOutEngineSound();
            RemoveFromWorld();
        }
    }
}
