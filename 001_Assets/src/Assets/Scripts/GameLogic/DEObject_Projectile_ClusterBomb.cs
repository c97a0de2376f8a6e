using UnityEngine;

public class DEObject_Projectile_ClusterBomb : DEObject_Projectile
{
	#region Vars
	public Vector3 velocity;
	public bool createCameraShakeEffect = false;
	Vector3 gravity = new Vector3(0f, 0f, -4f);
	#endregion

	#region Constructor & destructor
	public DEObject_Projectile_ClusterBomb()
	{
		shape = new FShape_Rect(Vector2.one * 0.1f);
		SetHitpoints(100f);
		level = 1;
	}
	#endregion

	#region Methods
	
	public override string objectTypeId
	{
		get
		{
			return "projectile_clusterbomb";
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

		const float DT = DEConstants.cDeltaTime60Fps;

		velocity = velocity + (gravity * DT);
		Vector3 newPosition = position3D + velocity * DT;

		SetPosition(newPosition);

		if(position3D.z <= 0f)
		{
			bool smokeEffectAllowed = DEQualitySettings.uiLowQuality
				? ((id % 4) == 0)
				: ((id % 2) == 0);

			DEExplosion.Create(world, position3D, damageCaused, 1.5f,
				smokeEffectAllowed ? "Effects/ClusterBomb" : null,
				((id%4) == 0) ? "clusterbomb_single_explode" : null,
				true,
				isFromAttackingFaction ? 5 : 2,
				owner, true);

			if(createCameraShakeEffect)
				RenderObjectManager.CameraShakeEffect(0.5f, 80f, 5f, 10f);

			RemoveFromWorld();
		}
	}

	#endregion
}
