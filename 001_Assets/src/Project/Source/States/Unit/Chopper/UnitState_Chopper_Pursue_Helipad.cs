/*
 * Flies a chopper to the mansion's helipad, lands it and parks it there for up to 20 seconds
 * before patrolling. OnStart claims the mansion's dockedChopper slot and reads the helipad offset
 * from the mansion sprite's geometry points. Update lowers targetHeight over the pad, which the
 * flying base turns into vertical input, and freezes rotor animations while landed. OnEnd restores
 * cruise height, releases the slot if this chopper holds it, and restarts the animations.
 */
using System;
using UnityEngine;

public class UnitState_Chopper_Pursue_Helipad : UnitState_Chopper_Pursue
{
	/// <summary>
	/// Mansion position at OnStart. Any later change aborts the landing, because the pad offset is
	/// relative to it.
	/// </summary>
	Vector2 mansionPosition = Vector2.zero;
	Vector3 helipadPosition = Vector3.zero;

	public UnitState_Chopper_Pursue_Helipad(DEObject_Unit_Air_Airplane_Propeller_Chopper owner) : base(owner) {}

	public override float targetDistance { get { return 0.0f; } }
	public override float targetDistanceTolerance { get { return 0.5f; } }
	public override bool avoidOtherChoppers { get { return false; } }

	float landedTimer;
	
	public override void OnStart (int previousStateId)
	{
		base.OnStart (previousStateId);

		DEObject_Mansion m = owner.world.RetrieveFirst<DEObject_Mansion>();
		// Only one chopper may dock. A missing or destroyed mansion, or one that already holds a
		// docked chopper, sends this chopper to Patrol.
		if (m == null || m.hitPoints <= 0.0f || m.dockedChopper != null)
		{
			SetState((int)E_ChopperState.Patrol);
			return;
		}
		else if (chopper != null && chopper.world != null && chopper.world.hasProcessedMessages && chopper.world.battleMode)
		{
			SetState((int)E_ChopperState.Patrol);
			return;
		}
		else
		{
			m.dockedChopper = chopper;
		}

		Priralin.UISprite sprite = m.GetTextureAtlas().FindSprite(m.GetSpriteIdForCurrentLevel());
		
		bool foundIt = false;
		helipadPosition = Vector3.zero;

		if (sprite != null && sprite.geometryData != null)
		{
			// Takes the first geometry point whose id contains the helipad marker. Its x and y are
			// an offset from the mansion, and its z is the pad height.
			for (int i = 0; i < sprite.geometryData.pointCount; ++i)
			{
				var p = sprite.geometryData.GetPointByIndex(i);
				if (p.id.Contains("helipad"))
				{
					helipadPosition = p.Get();
					foundIt = true;
					break;
				}
			}
		}

		if (!foundIt)
		{
			SetState((int)E_ChopperState.Patrol);
			return;
		}

		// where to land
		targetPosition = m.position2D + (Vector2)helipadPosition;
		mansionPosition = m.position2D;
		landedTimer = 0.0f;
	}

	public override void OnEnd (int nextStateId)
	{
		base.OnEnd (nextStateId);
		targetHeight = defaultFlightHeight;

		DEObject_Mansion m = owner.world.RetrieveFirst<DEObject_Mansion>();
		if (m != null && m.dockedChopper == chopper)
			m.dockedChopper = null;

		PauseAnims(false);
	}

	/// <summary>
	/// The pause flag lives in chopper.isLanded, so it is visible outside this state. The early
	/// return below skips repeated Animator and particle calls on every tick.
	/// </summary>
	bool _isPaused { get { return chopper.isLanded; } set { chopper.isLanded = value; } }
	private void PauseAnims(bool pause)
	{
		if (_isPaused == pause)
			return;

		_isPaused = pause;

		Action<GameObject, string>  findAndPause = delegate(GameObject go, string gameObjectName) { 
			Transform t = go.transform.Find(gameObjectName);
			if (t != null)
			{
				var child = t.gameObject;
				if (child != null && child.activeSelf)
				{
					// Paused rotors spin at 2% speed instead of stopping.
					if(pause)
						child.GetComponent<Animator> ().speed = 0.02f;
					else
						child.GetComponent<Animator> ().speed = 1;
				}
			}
		};

		var chopperObj = chopper.renderObject as RenderObject_Airplane_Chopper;
		if (chopperObj != null)
		{
			var go = chopperObj.GetGameObject();
			if (go != null)
			{
				var t = go.transform.Find("smoke");
				if (t != null)
				{
					if(pause)
						t.GetComponent<ParticleSystem>().Stop();
					else
						t.GetComponent<ParticleSystem>().Play();
				}
				findAndPause(go,"ChopperL01/Chopper_L01_TailRotor");
				findAndPause(go,"ChopperL01/Chopper_L01_Rotor");
				findAndPause(go,"ChopperL02/Chopper_L02_TailRotor");
				findAndPause(go,"ChopperL02/Chopper_L02_Rotor");
				findAndPause(go,"ChopperL03/Chopper_L03_TailRotor");
				findAndPause(go,"ChopperL03/Chopper_L03_Rotor");
			}
		}
	}

	public override void Update()
	{
        base.Update();

        // handle interruptions
        if (chopper.world.battleMode)
		{
			if (Update_FindTarget_Defend())
				return;
		}
		
		DEObject_Mansion m = chopper.world.RetrieveFirst<DEObject_Mansion>();
		if (m != null && m.position2D != mansionPosition)
		{
			// if mansion moved, abort!
			SetState((int)E_ChopperState.Idle);
			return;
		}

		if (m != null && m.hitPoints <= 0.0f)
		{
			// if mansion destroyed, abort!
			PauseAnims(false);
			SetState((int)E_ChopperState.Patrol);
			return;
		}
		
		if ((targetPosition - chopper.position2D).sqrMagnitude < 1.0f)
		{
			// Hovers 1.25 units above the pad's height once within 1 unit of the pad horizontally.
			targetHeight = helipadPosition.z + 1.25f;
			// we're above the helipad and close to landing
			if (DEMath.Abs(chopper.position3D.z - targetHeight) < 0.1f)
			{
				// Input is cleared after base.Update, so a landed chopper gets no yaw, throttle or
				// lift this tick.
				chopper.input = Vector4.zero;
				PauseAnims(true);
				
				landedTimer += 0.016666668f;
				// 20 seconds at 1/60 s per tick, about 1200 landed updates, before the chopper
				// leaves to patrol.
				if (landedTimer > 20.0f)
				{
					PauseAnims(false);
					SetState((int)E_ChopperState.Patrol);
					return;
				}
			}
		}
		else
		{
			// Away from the pad, for example after drifting more than 1 unit, the chopper climbs
			// back to cruise height and unpauses.
			targetHeight = defaultFlightHeight;
			PauseAnims(false);
		}
	}
}
