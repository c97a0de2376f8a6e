/*
 * Base for air units: ground units cannot target them, anti-air can unless overridden, they use
 * vehicle hit effects, and they count their updates.
 */
using UnityEngine;


using Priralin;

public abstract class DEObject_Unit_Air : DEObject_Unit
{
    public int updateCount = 0;

    public DEObject_Unit_Air()
    {
        _takeHitParticleEffectType = "Effects/TakeHit_Vehicle";
        _takeHitSoundEffectType = "vehicle_take_hit";
    }

    public override bool isTargetableByGroundUnits { get { return false; } }
    public virtual bool isTargetableByAntiAirWeapons { get { return true; } }
    public virtual Vector3 targetOffset { get { return Vector3.zero; } }

    protected override void VerticalPositionHack()
    {
        // HACK: Do nothing
    }

    public override void Update()
    {
        DEObject_Unit_Air_Update();
    }

    /// <summary>
    /// The count goes up before the base update, so subclass code running after it sees the current
    /// update already counted.
    /// </summary>
    protected void DEObject_Unit_Air_Update()
    {
        updateCount++;
        base.Update();
    }
}
