/*
 * Renders an anti-air missile with the shared airplane logic but no spot shadow, choosing its
 * model from the level of the anti-air trap that owns it.
 */
using UnityEngine;

public class RenderObject_Airplane_AAMissile     :   RenderObject_Airplane
{
	// Constructor
	public RenderObject_Airplane_AAMissile( DEObject_Unit_Air_Airplane_AAMissile obj )
		: base( obj )
    {
    }

	protected override bool createSpotShadow
	{
		get {
			return false;
		}
	}

	protected override string smokeTrailPrefab
	{
		get {
			return "Effects/AAMissileSmokeTrail";
		}
	}

	protected override string flyAudioId
	{
		get {
			return "aamissile_launch";
		}
	}

   	protected override Vector3 smokeEmitterOffset {
		get {
			return new Vector3(-0.1f, 0, 0);
		}
	}

	/// <summary>
	/// Trap level 2 or below gives the L01 model, 3 to 6 gives L02, and 7 and above gives L03; for
	/// example, level 5 gives L02. A missile without a trap owner uses the generic missile prefab.
	/// </summary>
	protected override string prefabPath
	{
		get {
			DEObject_Unit_Air_Airplane_AAMissile airplaneMissile = deObject as DEObject_Unit_Air_Airplane_AAMissile;

			if ( airplaneMissile != null && airplaneMissile.owner is DEObject_Trap_AntiAir )
			{
				DEObject_Trap_AntiAir parentTrap = airplaneMissile.owner as DEObject_Trap_AntiAir;

				if ( parentTrap.level <= 2 )
				{
					return "FBX/AATrapMissile/AATrapMissile_L01";
				}
				else if ( parentTrap.level <= 6 )
				{
					return "FBX/AATrapMissile/AATrapMissile_L02";
				}
				else{
					return "FBX/AATrapMissile/AATrapMissile_L03";
				}
			}

			return "FBX/AAMissile/AAMissilePrefab";
		}
	}
}
