using UnityEngine;

public class DEObject_Projectile_Shot : DEObject_Projectile
{
    #region Vars
    float initialDistance = -1f;
    float initialHeight = -1f;
    float aimHeight = 0.25f;
    float step = 0.65f;
    #endregion

    #region Constructor & destructor
    public DEObject_Projectile_Shot()
    {
        shape = new FShape_Rect(Vector2.one * 0.1f);
        SetHitpoints(100f);
    }
    #endregion

    #region Methods
    public override string objectTypeId
    {
        get
        {
            return "projectile_shot";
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
        base.Update();
        if (initialDistance < 0f)
        {
            initialDistance = (target.position2D - position2D).magnitude;
            initialHeight = position3D.z;
        }

        Vector2 diff = (target.position2D - position2D);

        float dist = diff.magnitude;
        if (dist > step)
        {
            diff = DEMath.MakeLength(diff, step);
            float shotheight = initialHeight +
            (target.position3D.z + aimHeight - initialHeight) *
                (1f - (dist / initialDistance));

            SetPosition((Vector3)(position2D + diff) + new Vector3(0, 0, shotheight));
        }else
        {
            target.TakeHit(damageCaused, damageCaused, diff, owner, true, false, false);
            RemoveFromWorld();
        }
    }
    #endregion
}
