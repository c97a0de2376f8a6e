using UnityEngine;

public class DEObject_Projectile_Grenade : DEObject_Projectile
{
    #region Vars
    float timer;
    public Vector3 initialPosition;
    public Vector3 targetPosition;
    const float timeToTarget = 1.5f;
    #endregion

    #region Constructor & destructor
    public DEObject_Projectile_Grenade()
    {
        shape = new FShape_Rect(Vector2.one * 0.1f);
        SetHitpoints(100f);
        level = 1;
        timer = 0f;
    }
    #endregion

    #region Methods
    
    public override string objectTypeId
    {
        get
        {
            return "projectile_grenade";
        }
    }

    public override string spreadsheetName
    {
        get
        {
            return null;
        }
    }

    /// <summary>
    /// Determines whether this instance is saved with game state.
    /// </summary>
    /// <returns><c>true</c> if this instance is saved with game state; otherwise, <c>false</c>.</returns>
    public override bool isSavedWithGameState
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Gets the size of the outer bounds.
    /// </summary>
    /// <value>The size of the outer bounds.</value>
    public override FShape_Rect outerBounds
    {
        get
        {
            return shape as FShape_Rect;
        }
    }

    /// <summary>
    /// Shifts the position and shape onto integer coordinates if necessary.
    /// </summary>
    public override void AlignToGrid()
    {
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    public override void Update()
    {
        const float DT = DEConstants.cDeltaTime60Fps;

        base.Update();
        timer += DT;
        float fraction = timer / timeToTarget;
        float origZ = initialPosition.z;
        SetPosition((Vector3)position2D + new Vector3(0, 0, DEMath.BounceFunction(fraction, 0.7f, 5f, 0.85f, 0.5f, 0.3f) +
            origZ * DEMath.Clamp01(0.7f - fraction)));
        if (fraction >= 1f)
        {
            DEExplosion.Create(world, position3D, damageCaused, timeToTarget,
                "Effects/GrenadeExplode",
                "game_grenade_explode", true,
                isFromAttackingFaction ? 5 : 2,
                owner, true);
            RemoveFromWorld();
        }else
        {
            Vector2 posToTarget = initialPosition + (targetPosition - initialPosition) * fraction;
            SetPosition(posToTarget);
        }
    }
    #endregion
}
