/*
 * Ranged units throw a grenade projectile that starts 0.25 above the unit and flies toward the
 * target's ground position. Each throw adds one of nine offsets to that position, so successive
 * grenades land scattered around the target. The grenade carries this unit as owner, the
 * spreadsheet's per-attack damage and the unit's faction flag.
 */
using Priralin;
using UnityEngine;

/// <summary>
/// Designates RangeAttack units that throw grenades dropping a Damage Explosion.
/// </summary>
public abstract class DEObject_Unit_RangeAttack_Grenade : DEObject_Unit_RangeAttack
{
	// ---------------------------------------------------------------------
	#region Instance state

	private const int totalPositionVariations = 9;
	/// <summary>
	/// Starts at 0 and is advanced before each read, so the first grenade uses case 1, not case 0.
	/// </summary>
	private int variationIndex;

	#endregion

	// ---------------------------------------------------------------------
	#region Initialization

	protected DEObject_Unit_RangeAttack_Grenade()
	{
		// Nothing to do.
	}

	#endregion

	// ---------------------------------------------------------------------
	#region Working methods

	private Vector2 nextPositionVariation
	{
		get
		{
			// Reading the property changes state. Each read steps through a 3x3 grid with 0.25
			// spacing, wrapping after nine reads: index 8 gives (8+1)%9 = 0, which is (0.25, 0).
			variationIndex = (variationIndex + 1) % totalPositionVariations;
			float a = 0.25f; // radius

			// Cloud
			switch (variationIndex)
			{
				case 0: return new Vector2(a, 0.0f);
				case 1: return new Vector2(a, a);
				case 2: return new Vector2(a, -a);

				case 3: return new Vector2(-a, 0.0f);
				case 4: return new Vector2(-a, a);
				case 5: return new Vector2(-a, -a);

				case 6: return new Vector2(0.0f, 0.0f);
				case 7: return new Vector2(0.0f, a);
				case 8:
				// Only index 8 can reach this branch, because the modulo keeps the index in the
				// range 0 to 8.
				default: return new Vector2(0.0f, -a);
			}
		}
	}

	public override void DoFire()
	{
		// Create grenade
		var grenade = new DEObject_Projectile_Grenade();

		// Init
		grenade.owner = this;
		grenade.initialPosition = this.position3D + new Vector3(0.0f, 0.0f, 0.25f);
		// Reads nextPositionVariation exactly once per shot, which advances the scatter cycle by
		// one.
		grenade.targetPosition = targetObject.position2D + this.nextPositionVariation;
		grenade.damageCaused = this.spreadsheet.damagePerAttack;
		// The attacking-faction flag is the inverse of this unit's friendly flag.
		grenade.isFromAttackingFaction = !friendly;

		// Add
		world.AddObject(grenade);
	}

	#endregion
}
