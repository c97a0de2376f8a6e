/*
 * Reuses the shot projectile's movement and hit logic unchanged, overriding only the reported
 * object type id.
 */
using UnityEngine;

public class DEObject_Projectile_CannonShot : DEObject_Projectile_Shot
{
	#region Constructor & destructor
	public DEObject_Projectile_CannonShot()
	{
	}
	#endregion

	#region Methods
	public override string objectTypeId
	{
		get
		{
			return "projectile_cannonshot";
		}
	}
	#endregion
}
