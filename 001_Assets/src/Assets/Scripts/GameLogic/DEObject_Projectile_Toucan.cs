using UnityEngine;

public class DEObject_Projectile_ToucanShot : DEObject_Projectile {
    #region Vars
    float initialDistance = -1f;
    float step = 0.65f;
    public Vector3 targetPosition = Vector3.zero;
    #endregion

    #region Constructor & destructor
    public DEObject_Projectile_ToucanShot ()
	{
		shape = new FShape_Rect (Vector2.one * 0.1f);
		SetHitpoints (100f);
	}
	#endregion

	#region Methods
	public override string objectTypeId {
		get {
			return "projectile_toucanshot";
		}
	}

	public override string spreadsheetName {
		get {
			return null;
		}
	}

	/// <summary>
	/// Determines whether this instance is saved with game state.
	/// </summary>
	/// <returns><c>true</c> if this instance is saved with game state; otherwise, <c>false</c>.</returns>
	public override bool isSavedWithGameState {
		get {
			return false;
		}
	}

	/// <summary>
	/// Gets the size of the outer bounds.
	/// </summary>
	/// <value>The size of the outer bounds.</value>
	public override FShape_Rect outerBounds {
		get {
			return shape as FShape_Rect;
		}
	}

	/// <summary>
	/// Shifts the position and shape onto integer coordinates if necessary.
	/// </summary>
	public override void AlignToGrid ()
	{
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	public override void Update ()
	{
		base.Update ();

		if (initialDistance < 0f)
		{
            initialDistance = (targetPosition - position3D).magnitude;
		}

		Vector3 diff = (targetPosition - position3D);

		float dist = diff.magnitude;
		if (dist > step)
		{
			diff = DEMath.MakeLength(diff, step);

			SetPosition(position3D + diff);
		} else {
			RemoveFromWorld();
			string effectPath = "Effects/AirplaneShot";
			if(DEQualitySettings.uiLowQuality)
				effectPath = "Effects/GrenadeExplode";
			
			DEExplosion.Create(world, targetPosition, damageCaused, 1.5f,
				effectPath,
				null,
				false, isFromAttackingFaction ? 5 : 2,
				owner, true);
		}
	}
	#endregion
}
