/*
 * Abstract base holding the target, owner, damage and faction flag shared by projectiles, which
 * ground units cannot target.
 */
using UnityEngine;

public abstract class DEObject_Projectile : DEObject
{
	#region Vars
	public DEObject target;
	public DEObject owner;
	public float damageCaused = 1f;
	public bool isFromAttackingFaction = true;
	#endregion

	#region Constructor & destructor
	protected DEObject_Projectile()
	{
	}
	#endregion

	#region Methods
	public override bool isTargetableByGroundUnits
	{
		get
		{
			return false;
		}
	}
	#endregion
}
