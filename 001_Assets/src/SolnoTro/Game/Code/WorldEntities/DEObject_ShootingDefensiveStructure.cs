/*
 * Runs the firing loop for defensive structures that shoot at hostile units. Update, called once
 * per cycle, keeps or drops the current target, searches for a new one every eighth cycle while it
 * has none, and counts cycles while the target stays in range. When the count passes CyclesPerShot
 * it calls DoFire, which spawns a projectile from the turret's origin and may draw a short-lived
 * muzzle flash through CreateMuzzleFlash. Subclasses choose the projectile type, shot rate, sound
 * and whether propeller airplanes are valid targets.
 */
using UnityEngine;

public abstract class DEObject_ShootingDefensiveStructure : DEObject_RangeDefenseStructure
{
	public DEDefensiveStructureTurretSprites turretSprites;

	public DEObject target;

	/// <summary>
	/// Counts cycles with a target in range. It resets after each shot and whenever the target is
	/// lost in range checks.
	/// </summary>
	private int fireTimer;

	/// <summary>
	/// Counts cycles spent without a target, so the world-wide closest-unit search runs only on
	/// every eighth cycle.
	/// </summary>
	private int findTargetLoadBalancer;

	public bool shotThisCycle;

	public bool forceDisabled;

	/// <summary>
	/// A negative value means "not yet read"; Update fills it from the spreadsheet on the first
	/// cycle.
	/// </summary>
	protected float attackRange = -1f;

	protected virtual bool allowShootingAirplanes => false;

	public override bool isCloakable => level >= 3;

	public override bool hasTarget => !(target == null);

	protected virtual string shootAudioId => "game_guard_tower_shoot";

	private void DoFire()
	{
		if (world.battleEndedConditionReached)
		{
			return;
		}
		// Without turret sprites the projectile starts 0.8 above the structure's own position.
		Vector3 vector = ((turretSprites != null) ? turretSprites.GetProjectileOrigin() : (position3D + new Vector3(0f, 0f, 0.8f)));
		if (RenderObjectManager.enabled)
		{
			string @string = spreadsheet.GetString("muzzleFlashSprite");
			if (@string != null && @string.Length > 0)
			{
				// Only the horizontal offset from the structure to the muzzle is kept, so the
				// flash points outward from the structure's centre.
				Vector3 mapDirection = vector - position3D;
				mapDirection.z = 0f;
				CreateMuzzleFlash(@string, vector, mapDirection);
			}
		}
		DEObject_Projectile dEObject_Projectile = CreateProjectile();
		dEObject_Projectile.owner = this;
		dEObject_Projectile.target = target;
		dEObject_Projectile.damageCaused = CalcDamagePerAttack();
		dEObject_Projectile.SetPosition(vector);
		world.AddObject(dEObject_Projectile);
		AudioManager.Play(shootAudioId, this);
	}

	protected virtual DEObject_Projectile CreateProjectile()
	{
		return new DEObject_Projectile_Shot();
	}

	private void CreateMuzzleFlash(string spriteId, Vector3 mapPosition, Vector3 mapDirection)
	{
		Priralin.UITextureAtlas textureAtlas = GetTextureAtlas();
		Priralin.UISprite uISprite = textureAtlas.FindSprite(spriteId);
		if (uISprite == null)
		{
			int num;
			// When the plain sprite id is missing, this counts the numbered variants id_0, id_1, …
			// up to the first gap. With three variants num ends at 3, and one of the three is
			// picked at random.
			for (num = 0; textureAtlas.FindSprite(spriteId + "_" + num) != null; num++)
			{
			}
			if (num > 0)
			{
				int index = Random.Range(0, num);
				uISprite = textureAtlas.FindSprite(spriteId + "_" + index);
			}
		}
		Priralin.UIControl_DrawCall uIControl_DrawCall = new Priralin.UIControl_DrawCall();
		uIControl_DrawCall.SetInfo(new Priralin.UIControlInfo());
		uIControl_DrawCall.MakeInfoUnique();
		uIControl_DrawCall.info.atlasId = Priralin.UISystem.MakeIdFromResourcePath(spreadsheet.atlasPath);
		uIControl_DrawCall.info.materialPath = spreadsheet.materialPath;
		uIControl_DrawCall.info.id = objectTypeId + "_" + spriteId;
		uIControl_DrawCall.info.size = "1,1";
		uIControl_DrawCall.Add(RenderObject_Structure.CreateAlignedSprite(uISprite));
		// The draw call is attached to the map root so that Update below can build its game object
		// under the map.
		Map.mapRoot.Add(uIControl_DrawCall);
		Vector2 vector = Map.MapToUI3D_Legacy(mapPosition);
		uIControl_DrawCall.info.offset = string.Concat(vector.x, ",", vector.y);
		uIControl_DrawCall.position = new Vector2(vector.x, vector.y);
		// Subtracting 0.01 from the structure's own z offset draws the flash in front of the
		// structure.
		uIControl_DrawCall.info.zOffset = RenderObject.ComputeZOffset(position2D) - 0.01f;
		Vector2 vector2 = Map.MapToUI3D_Legacy(mapPosition + mapDirection);
		Vector2 vector3 = Map.MapToUI3D_Legacy(mapPosition);
		// The direction is projected into UI space before taking its angle, so the rotation
		// matches the on-screen view. The factor 57.29578 converts radians to degrees.
		Vector2 vector4 = vector2 - vector3;
		float z = Mathf.Atan2(vector4.y, vector4.x);
		uIControl_DrawCall.GetGameObject().transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, z * 57.29578f));
		float @float = spreadsheet.GetFloat("muzzleFlashScale", 1f);
		uIControl_DrawCall.GetGameObject().transform.localScale = Vector3.one * @float;
		uIControl_DrawCall.Update();
		// Once it is removed from the UI tree with callOnRemove false, the game object's removal
		// is left to the SelfDestructFrames component added next.
		uIControl_DrawCall.parent.Remove(uIControl_DrawCall, callOnRemove: false);
		uIControl_DrawCall.GetGameObject().AddComponent<SelfDestructFrames>().frames = 2;
	}

	protected virtual int CyclesPerShot()
	{
		return spreadsheet.cyclesPerShot;
	}

	public override void Update()
	{
		shotThisCycle = false;
		if (attackRange < 0f)
		{
			attackRange = spreadsheet.attackRange;
		}
		base.Update();
		// If the structure is upgrading, destroyed, off the network or force-disabled, it drops
		// its target. Its fire timer keeps its value.
		if (!upgrading && hitPoints > 0f && IsConnectedToNetwork() && !forceDisabled)
		{
			if (target != null && ((target.position2D - position2D).sqrMagnitude > attackRange * attackRange || target.hitPoints <= 0f))
			{
				target = null;
			}
			if (target == null)
			{
				findTargetLoadBalancer++;
				if (findTargetLoadBalancer >= 8)
				{
					// Missiles, friendly units and dead units are never picked. Other units
					// qualify only if ground units can target them, or if they are propeller
					// airplanes and this subclass allows shooting airplanes.
					target = world.FindClosestNonConnectionObjectMatchingCriteria(position2D, (DEObject_Unit unit) => (!(unit != null) || !(unit is DEObject_Unit_Missile)) && unit != null && !unit.friendly && unit.hitPoints > 0f && (unit.isTargetableByGroundUnits || (unit is DEObject_Unit_Air_Airplane_Propeller && allowShootingAirplanes)));
					findTargetLoadBalancer = 0;
				}
			}
			if (target != null && (target.position2D - position2D).sqrMagnitude <= attackRange * attackRange)
			{
				fireTimer++;
				// The timer must exceed CyclesPerShot. With 10 cycles per shot, a shot happens on
				// the 11th cycle in range.
				if (fireTimer > CyclesPerShot() && world != null && !world.battleEndedConditionReached)
				{
					fireTimer = 0;
					DoFire();
					shotThisCycle = true;
				}
			}
			else
			{
				target = null;
				fireTimer = 0;
			}
		}
		else
		{
			target = null;
		}
		if (turretSprites != null)
		{
			turretSprites.Update();
		}
	}
}
