/*
 * A short-lived homing missile using the airplane flight model. Launch builds it, sets damage,
 * target and state, and adds it to the world. Each update it speeds up over its first half second
 * and turns sharper, then explodes after five seconds or on reaching the ground.
 */
using UnityEngine;


using Priralin;

public class DEObject_Unit_Air_Airplane_AAMissile : DEObject_Unit_Air_Airplane
{
    /// <summary>
    /// Advances by a fixed 1/60 per update, not by real time.
    /// </summary>
    private float lifeTime = 0f;
    public DEObject owner = null;
    public bool destroyOnGroundImpact = true;
    public float damage = 10f;

    public DEObject_Unit_Air_Airplane_AAMissile()
        :
        base()
    {
        stateMachine.RegisterState(new UnitState_AAMissile_PursueTarget(this), UnitState_AAMissile_PursueTarget.instanceId);
        stateMachine.RegisterState(new UnitState_AAMissile_DirectPursueTarget(this), UnitState_AAMissile_DirectPursueTarget.instanceId);
        stateMachine.RegisterState(new UnitState_AAMissile_Explode(this), UnitState_AAMissile_Explode.instanceId);
        rollInterpolationPerFrame = 0.2f;
    }

    public override string objectTypeId { get { return "aamissile"; } }
    public override bool canPopulateDefensiveStructures { get { return false; } }
    public override bool isTargetableByAntiAirWeapons { get { return false; } }

    public override string spreadsheetName { get { return "Unit_ClusterBombBeacon"; } }

    public override void Update()
    {
        lifeTime += 0.016666668f;

        base.Update();

        // k ramps from 0 to 1 as lifeTime goes from 0 to 0.5; flight speed rises from 3.5 to 30
        // and yaw speed from 30 to 3000, then both stay there.
        var k = DEMath.Clamp01(lifeTime/0.5f);

        goingUpSpeed = goingDownSpeed = goingFlatSpeed = DEMath.SInterpolate(3.5f, 30, k);
        maxYawSpeed = DEMath.SInterpolate(30, 3000, k);

        // Reached after 300 updates.
        if (lifeTime > 5)
            SetState(UnitState_AAMissile_Explode.instanceId);
    }

    public static DEObject_Unit_Air_Airplane_AAMissile Launch(DEObject owner, DEObject target, float yaw, float damage, Vector3 missileOrigin, bool friendly, DEGameState world)
    {
        if (target == null)
        {
            DEDebug.LogError("DEObject_Unit_Air_Airplane_AAMissile.Launch - target == null");
            return null;
        }

        var missile = new DEObject_Unit_Air_Airplane_AAMissile();
        missile.damage = damage;
        missile.targetObject = target;
        missile.SetPosition(missileOrigin);
        missile.friendly = true; // this is here to make sure the state doesn't respond with "target not found!" before we have a chance to set our friendliness to proper value
        missile.SetHitpoints(1000);
        missile.yaw = yaw;
        missile.friendly = friendly;
        missile.owner = owner;
        missile.SetState(UnitState_AAMissile_PursueTarget.instanceId);
        world.AddObject(missile);

        return missile;
    }

    /// <summary>
    /// Replaces the airplane crash with the explode state; does nothing when destroyOnGroundImpact
    /// is false.
    /// </summary>
    protected override void Update_Destroy()
    {
        if (destroyOnGroundImpact)
        {
            if (this.position3D.z <= 0.1f)
            {
                SetState(UnitState_AAMissile_Explode.instanceId);
            }
        }
    }
}
