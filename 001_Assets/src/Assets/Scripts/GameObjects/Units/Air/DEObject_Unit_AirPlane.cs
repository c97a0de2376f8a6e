/*
 * A simple flight model. While alive, Update eases pitch and roll toward the stick input and turns
 * yaw from roll; once hit points reach zero the plane spins into a dive instead. Every update then
 * moves it along its orientation at a speed that depends on pitch, and on reaching the ground it
 * explodes and leaves the world.
 */
using UnityEngine;


using Priralin;

public abstract class DEObject_Unit_Air_Airplane : DEObject_Unit_Air
{
    public float yaw = 0f;
    public float roll = 0f;
    public float pitch = 0f;
    public float maxPitch = 17.5f;
    public float maxRoll = 25f;
    public float maxYawSpeed = 30f;
    public float speed = 6.5f;

    public float goingDownSpeed = 10.5f;
    public float goingUpSpeed = 4.5f;
    public float goingFlatSpeed = 5.5f;
    protected float rollInterpolationPerFrame = 0.1f;

    public bool updateControls = true;

    public Vector2 input = Vector2.zero;

    private bool hadHitpoints = true;

    protected DEObject_Unit_Air_Airplane()
    {
    }

    public DEMath.Quaternion ComputeOrientation()
    {
        // Euler angles are passed as roll, pitch, yaw in that order.
        DEMath.Quaternion q = DEMath.Quaternion.Euler(new Vector3(roll, pitch, yaw));
        return q;
    }

    public Vector3 ComputeDirection()
    {
        // The heading is the x axis rotated by the current orientation.
        Vector3 v = new Vector3(1, 0, 0);
        v = ComputeOrientation() * v;
        return v;
    }

    public override void Update()
    {
        base.Update();

        if (updateControls)
            Update_Controls();

        Update_Position();
        Update_Destroy();
    }

    private void Update_Controls()
    {
        if (this.hitPoints > 0)
        {
            // Eases 10% toward the target each update; e.g. input.y = 1 targets a pitch of -17.5.
            var wantedPitch = -input.y * this.maxPitch;
            if (DEMath.Abs(wantedPitch - this.pitch) > 0.0001f)
                this.pitch = this.pitch + (wantedPitch - this.pitch)*0.1f;

            var wantedRoll = -input.x*this.maxRoll;
            if (DEMath.Abs(wantedRoll - this.roll) > 0.0001f)
                this.roll += (wantedRoll - this.roll) * this.rollInterpolationPerFrame;

            // Yaw rate scales with roll; full roll of 25 turns 0.5 degrees per update at
            // maxYawSpeed 30.
            this.yaw += -(this.roll / this.maxRoll)*0.016666668f*this.maxYawSpeed;
            this.yaw = DEMath.AngleWrap360(this.yaw);
        }
        else
        {
            // The first dead update sets pitch to -maxPitch; after that pitch rises by 0.5 per
            // update up to 85 while roll spins 5 per update.
            if (hadHitpoints)
            {
                this.pitch = -maxPitch;
                hadHitpoints = false;
            }

            this.roll += 5;

            if (pitch < 85)
                pitch += 0.5f;

            // The id decides the spin direction, so different planes fall differently.
            switch (DEMath.Abs(this.id) % 3)
            {
                case 0: this.yaw++; break;
                case 1: this.yaw -= 1; break;
                case 2: this.yaw = this.yaw; break;
            }
        }
    }

    public Vector3 ComputeSpeed()
    {
        return ComputeDirection() * speed;
    }

    private void Update_Position()
    {
        var targetSpeed = goingFlatSpeed;
        // Pitch picks the speed: +maxPitch gives t = 1 and goingDownSpeed, -maxPitch gives
        // goingUpSpeed.
        if (DEMath.Abs(this.pitch) > 0.1f)
            targetSpeed = DEMath.Interpolate(goingUpSpeed, goingDownSpeed, 0.5f + this.pitch / maxPitch / 2);

        // Speed moves 1% toward the target per update.
        speed = DEMath.Interpolate(speed, targetSpeed, 0.01f);

        var deltaPos = ComputeSpeed() * 0.016666668f;

        this.SetPosition(this.position3D + deltaPos);
    }

    /// <summary>
    /// At height 0.1 or below, an explosion is placed on the ground under the plane, which is then
    /// killed and removed from the world.
    /// </summary>
    protected virtual void Update_Destroy()
    {
        if (this.position3D.z <= 0.1f)
        {
            const float damage = 300f;
            const float explosionRadius = 2f;

            var am = friendly ? 2 : 5;

            var coords = this.position3D;
            coords.z = 0;

            DEExplosion.Create(this.world, coords, damage, explosionRadius, "Effects/CarBombExplode", "airplane_explode", friendly, am, this);
            this.ForceDead();

            RenderObjectManager.CameraShakeEffect(0.5f, 80, 5, 10);
            this.RemoveFromWorld();
        }
    }
}
