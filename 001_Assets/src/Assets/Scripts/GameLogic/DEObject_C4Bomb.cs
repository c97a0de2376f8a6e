/*
 * A planted bomb that counts down simulation cycles, then explodes against the side opposite the
 * faction that planted it, shakes the camera and leaves the world.
 */
using UnityEngine;

/// <summary>
/// The bomb a demolition expert plants on a structure: it flashes for a while, then explodes.
/// </summary>
public class DEObject_C4Bomb : DEObject_Projectile
{
	const float explosionRadius = 1.5f;
	int cyclesToExplosion = 120;

	public DEObject_C4Bomb()
	{
		shape = new FShape_Rect(Vector2.one * 0.1f);
		SetHitpoints(100f);
	}

	public override string objectTypeId { get { return "c4bomb"; } }
	public override string spreadsheetName { get { return null; } }
	public override bool isSavedWithGameState { get { return false; } }
	public override FShape_Rect outerBounds { get { return shape as FShape_Rect; } }
	public override void AlignToGrid() { }

	public override void Update()
	{
		base.Update();

		// Pre-decrement: starting from 120, the 120th Update brings it to 0 and falls through to
		// the explosion.
		if (--cyclesToExplosion > 0)
		{
			return;
		}

		// An attacker's bomb hits defending buildings and units; a defender's bomb hits only
		// attacking units.
		int flags = isFromAttackingFaction
			? DEExplosion.FLAG_DAMAGE_DEFENDING_BUILDINGS | DEExplosion.FLAG_DAMAGE_DEFENDING_UNITS
			: DEExplosion.FLAG_DAMAGE_ATTACKING_UNITS;
		DEExplosion.Create(world, position3D, damageCaused, explosionRadius, "Effects/CarBombExplode", "game_mine_explode",
			true, flags, owner, true, true, true);
		RenderObjectManager.CameraShakeEffect(0.5f, 40.0f, 10.0f, 10.0f);
		RemoveFromWorld();
	}
}
