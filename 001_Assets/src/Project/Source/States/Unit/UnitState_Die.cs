/*
 * Plays a unit's death. OnStart picks a facing and registers the kill. Each Update slides the body
 * back, bounces its height from the starting z, and removes it from the world after 100 updates.
 */
using UnityEngine;

public class UnitState_Die : UnitState
{
	/// <summary>
	/// The pushback lasts 30 updates; the body stays for 100 updates in total.
	/// </summary>
	public const int totalDeadFrames = 100;	const int movebackFrames = 30;

	public int deadUpdateCount;

	float startingZ;

	public UnitState_Die(DEObject_Unit owner) : base(owner) {}

	public override void OnStart(int previousState)
	{
		Vector2 dir = owner.lastHitDirection;
		// With no recorded hit direction the death animation faces the target, or (1,1) if there
		// is none. A non-directional clip is used when the directional one fails.
		if (dir.sqrMagnitude < 0.0000001f)
		{
			if (owner.targetObject != null)
				dir = owner.targetObject.position2D - owner.position2D;
			else
				dir = Vector2.one;
		}
		if (!owner.animPlayer.SetAnim("die", dir))
			owner.animPlayer.SetAnim("die");

		deadUpdateCount = 0;

		owner.RegisterKilledUnit();

		startingZ = owner.position3D.z;
	}

	public override void Update()
	{
		// The slide direction points away from the target, opposite to the facing chosen in
		// OnStart.
		Vector2 dir = owner.lastHitDirection;
		if (dir.sqrMagnitude < 0.0000001f)
		{
			if (owner.targetObject != null)
				dir = owner.position2D - owner.targetObject.position2D;
			else
				dir = Vector2.one;
		}

		int f0 = movebackFrames - deadUpdateCount;
		if (f0 < 0)
			f0 = 0;
		// The step shrinks linearly from 0.084 at update 0 to 0 at update 30, sliding about 1.30
		// units in total (0.0028 times 465).
		dir = dir.normalized * 0.0028f * f0;

		owner.SetPosition(owner.position2D + dir);
		
		// t reaches 1 at update 30 and keeps growing after that. The height is the bounce curve of
		// t added to the starting z.
		float t = (float)deadUpdateCount / movebackFrames;
		float ft = DEMath.BounceFunction(t, 0.5f, 1, 0.75f, 0.50f, 0) + startingZ;

		owner.SetPosition(new Vector3(owner.position2D.x, owner.position2D.y, ft));

		deadUpdateCount++;
		if (deadUpdateCount >= totalDeadFrames)
			owner.RemoveFromWorld();
	}

}
