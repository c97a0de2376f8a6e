/*
 * Drives the replay camera with a small state machine of four states: Idle, SelectTarget,
 * FollowTarget and Hover. After a few seconds without input, Idle hands over to SelectTarget.
 * SelectTarget picks a living hostile unit and stores it in the machine's shared currentTarget.
 * FollowTarget reads that target and pans and zooms the Map camera toward it. Hover drifts to a
 * random spot when there is no target. ReplayCameraController registers the states, starts in Idle
 * and forwards its Update to the machine each frame.
 */
using System;
using System.Collections.Generic;
using Priralin;
using UnityEngine;

/// <summary>
/// currentTarget is the only state shared between states: SelectTarget and FollowTarget write it,
/// and FollowTarget reads it every frame.
/// </summary>
class RCCStateMachine : Priralin.SimpleStateMachine<RCCStateId, Priralin.SimpleStateMachineState<RCCStateId>>
{
	public DEObject_Unit currentTarget;
}

class RCCState : Priralin.SimpleStateMachineState<RCCStateId>
{
    protected RCCStateMachine owner;

    public RCCState(RCCStateMachine owner)
	{
		this.owner = owner;
	}

    protected bool SetState(RCCStateId stateId)
	{
		return owner.SetState(stateId);
	}

	/// <summary>
	/// Returns null when the active screen is not a GameScreen_Town, so the world lookup depends on
	/// being in the town screen.
	/// </summary>
	protected DEGameState GetGameState()
	{
		GameScreen_Town town = Game.currentScreen as GameScreen_Town;
		return town == null ? null : town.world;
	}

    /// <summary>
    /// States that call this base Update drop back to Idle on any key or touch. Idle and
    /// FollowTarget call it; SelectTarget and Hover override Update without calling it.
    /// </summary>
    public override void Update()
	{
		base.Update();
		// Go to Idle state if any input is detected
		if (UnityEngine.Input.anyKey || (UnityEngine.Input.touches != null && UnityEngine.Input.touches.Length > 0))
		{
			SetState(RCCStateId.Idle);
		}
	}

	/// <summary>
	/// Collects every non-friendly unit with positive hit points, so dead or friendly units are
	/// never chosen as targets.
	/// </summary>
	protected List<DEObject_Unit> GetAttackers()
	{
		var world = GetGameState();
		var result = new List<DEObject_Unit>();
		for (int i = 0; i < world.UnitCount(); ++i)
		{
			var unit = world.GetUnitByIndex(i);
			if (unit != null && !unit.friendly && unit.hitPoints > 0)
			{
				result.Add(unit);
			}
		}
		return result;
	}
}

class RCCState_Idle : RCCState
{
    private float timer;

    public RCCState_Idle(RCCStateMachine owner) : base(owner) {}

    public override void OnStart(RCCStateId previousState)
	{
		base.OnStart(previousState);
		// Reset on each entry so the 3 second wait restarts after every input or return to Idle.
		timer = 0.0f;
	}

	public override void Update()
	{
		timer += UnityEngine.Time.deltaTime;
		if (timer > 3.0f)
		{
			SetState(RCCStateId.SelectTarget);
		}
		base.Update();
	}
}

class RCCState_SelectTarget : RCCState
{
    public RCCState_SelectTarget(RCCStateMachine owner) : base(owner) {}

    public override void Update()
	{
		var attackers = GetAttackers();
		if (attackers.Count > 0)
		{
			var target = attackers[DE.random.Next(0, attackers.Count)];
			// Rerolls at most 5 times while the pick is a vehicle in RetreatWait, so such a
			// vehicle can still be chosen if the rerolls keep hitting one.
			for (int tries = 0; tries < 5 && target != null && target is DEObject_Vehicle && target.stateMachine.currentStateId == UnitStates.RetreatWait; ++tries)
			{
				target = attackers[DE.random.Next(0, attackers.Count)];
			}
			// Cluster bomb beacons are discarded; the state then falls through to Hover instead of
			// following them.
			if (target is DEObject_Unit_ClusterBombBeacon)
			{
				target = null;
			}
			if (target != null)
			{
				owner.currentTarget = target;
				SetState(RCCStateId.FollowTarget);
				return;
			}
		}
		SetState(RCCStateId.Hover);
	}
}

class RCCState_FollowTarget : RCCState
{
    /// <summary>
    /// The target's own targetObject as seen on the previous frame; a change in it makes the camera
    /// reselect.
    /// </summary>
    protected DEObject targetsLastTarget;
    protected float timer;
    protected float targetZoom;
    protected float startZoom;
    protected float deadTimer;
    protected Vector2 startPosition;
    protected float panTime = 2.0f;
    /// <summary>
    /// Most negative unit id seen so far, as reported by GetLastDeployedId; it is used to notice
    /// newly deployed units.
    /// </summary>
    protected int lastDeployedUnitId = -1;

    public RCCState_FollowTarget(RCCStateMachine owner) : base(owner)
	{
	}

    public override void OnStart(RCCStateId previousState)
	{
		base.OnStart(previousState);
		if (owner.currentTarget == null)
		{
			SetState(RCCStateId.Idle);
			return;
		}
		startPosition = Map.GetCameraWorldPos();
		startZoom = Map.zoom;
		// If attacker is an aircraft, don't zoom so far (planes are too small at high zoom levels)
		if (owner.currentTarget is DEObject_Unit_Air_Airplane)
		{
			// Aircraft zoom stays in the lowest quarter of the zoom range, and other units in the
			// lowest half. For example, with minZoom 1 and maxZoom 5, aircraft get 1 to 2 and
			// other units get 1 to 3.
			targetZoom = Map.minZoom + (Map.maxZoom - Map.minZoom) / 4 * (float)DE.random.NextDouble();
		}
		else
		{
			targetZoom = Map.minZoom + (Map.maxZoom - Map.minZoom) / 2 * (float)DE.random.NextDouble();
		}
		// Pan time is a random value from 1 to 3 seconds, and the branches below may change it.
		panTime = 1.0f + 2.0f * (float)DE.random.NextDouble();
		timer = 0.0f;
		deadTimer = 0.0f;
		targetsLastTarget = null;
		float distSqr = (GetTargetPosition() - startPosition).sqrMagnitude;
		// A large zoom change, a target more than 20 units away, or a 40% random roll sets timer
		// equal to panTime. That makes t 1 on the first Update, so the camera cuts straight to the
		// target. A target within 10 units instead gets 5 extra seconds for a slow pan.
		if (DEMath.Abs(startZoom - targetZoom) > 0.75f)
		{
			timer = 1.0f;
			panTime = 1.0f;
		}
		else if (distSqr <= 10.0f * 10.0f)
		{
			panTime += 5.0f;
		}
		else if (distSqr > 20.0f * 20.0f || DE.random.NextDouble() > 0.6f)
		{
			timer = 1.0f;
			panTime = 1.0f;
		}
		lastDeployedUnitId = GetLastDeployedId();
	}

	protected virtual Vector2 GetTargetPosition()
	{
		Vector2 position = owner.currentTarget.position2D;
		// For non-vehicles that have a target, aims at the point 75% of the way from the unit to
		// its target, to frame both. For example, a unit at (0,0) with a target at (8,4) gives
		// (6,3).
		if (!(owner.currentTarget is DEObject_Vehicle) && owner.currentTarget.targetObject != null)
		{
			position = owner.currentTarget.position2D + (owner.currentTarget.targetObject.position2D - owner.currentTarget.position2D) * 0.75f;
		}
		return position;
	}

	public override void Update()
	{
		base.Update();
		if (owner.currentTarget == null)
		{
			SetState(RCCStateId.Idle);
			return;
		}
		// targetsLastTarget is null on the first frame, so a switch can only be detected from the
		// second frame onward.
		if (targetsLastTarget != null && targetsLastTarget != owner.currentTarget.targetObject)
		{
			SetState(RCCStateId.SelectTarget);
			return;
		}
		targetsLastTarget = owner.currentTarget.targetObject;
		timer += UnityEngine.Time.deltaTime;
		// t runs from 0 to 1 over panTime. Interpolation starts from the position and zoom
		// captured in OnStart, so the path stays smooth even while the target moves.
		float t = DEMath.Clamp01(timer / panTime);
		var targetPosition = GetTargetPosition();
		Map.SetCameraWorldPos(DEMath.SInterpolate(startPosition, targetPosition, t));
		Map.zoom = DEMath.SInterpolate(startZoom, targetZoom, t);
		if (owner.currentTarget.hitPoints <= 0.0f)
		{
			deadTimer += UnityEngine.Time.deltaTime;
		}
		// Go to next attacker after some time
		if (timer > 7.0f + panTime || deadTimer > 1.0f)
		{
			SetState(RCCStateId.SelectTarget);
		}
		int deployedId = GetLastDeployedId();
		// A smaller id than the recorded one counts as a new deployment. It only takes over the
		// camera once the current shot has run for more than 2 seconds. Otherwise the id is just
		// recorded, so that unit will not trigger a switch later.
		if (deployedId < lastDeployedUnitId)
		{
			// A new unit got deployed: target it
			if (timer > 2.0f)
			{
				var target = GetGameState().RetrieveObject(deployedId) as DEObject_Unit;
				if (target != null)
				{
					owner.currentTarget = target;
					SetState(RCCStateId.FollowTarget);
				}
			}
			lastDeployedUnitId = deployedId;
		}
	}

	// Get the id of the newest unit that is currently deployed
	private int GetLastDeployedId()
	{
		// Starts at 0 and keeps the smallest unit id below it, so it returns 0 when no unit has a
		// negative id.
		int result = 0;
		var world = GetGameState();
		for (int i = 0; i < world.UnitCount(); ++i)
		{
			var unit = world.GetUnitByIndex(i);
			if (unit != null && unit.id < result)
			{
				result = unit.id;
			}
		}
		return result;
	}
}

/// <summary>
/// Reuses FollowTarget's timing and zoom fields but never reads currentTarget. OnStart deliberately
/// skips the base version, which would bail out to Idle with no target.
/// </summary>
class RCCState_Hover : RCCState_FollowTarget
{
	private Vector2 targetPosition;

    public RCCState_Hover(RCCStateMachine owner) : base(owner) {}

    public override void OnStart(RCCStateId previousState)
	{
		startPosition = Map.GetCameraWorldPos();
		startZoom = Map.zoom;
		targetZoom = Map.minZoom + (Map.maxZoom - Map.minZoom) * (float)(DE.random.NextDouble() * 0.5);
		panTime = 1.0f + 2.0f * (float)DE.random.NextDouble();
		timer = 0.0f;
		deadTimer = 0.0f;
		targetsLastTarget = null;
		// The destination is random, from 5 to 45 on each axis.
		targetPosition = new Vector2(5.0f + (float)(40.0 * DE.random.NextDouble()), 5.0f + (float)(40.0 * DE.random.NextDouble()));
		// This gives a slow drift of 11 to 13 seconds.
		panTime += 10.0f;
	}

	public override void Update()
	{
		timer += UnityEngine.Time.deltaTime;
		float t = DEMath.Clamp01(timer / panTime);
		Map.SetCameraWorldPos(DEMath.SInterpolate(startPosition, targetPosition, t));
		Map.zoom = DEMath.SInterpolate(startZoom, targetZoom, t);
		// Keep going to hover destination, but if some attackers come and attack a structure, follow the action for a while
		if (timer > 3.0f + panTime || GetAttackers().Count > 0)
		{
			SetState(RCCStateId.SelectTarget);
		}
	}
}

/// <summary>
/// Owns the replay camera state machine. Update must be called once per frame.
/// </summary>
public class ReplayCameraController
{
	private bool firstUpdate = true;
	private RCCStateMachine stateMachine = new RCCStateMachine();

    public ReplayCameraController()
	{
		stateMachine.RegisterState(new RCCState_Idle(stateMachine), RCCStateId.Idle);
		stateMachine.RegisterState(new RCCState_SelectTarget(stateMachine), RCCStateId.SelectTarget);
		stateMachine.RegisterState(new RCCState_FollowTarget(stateMachine), RCCStateId.FollowTarget);
		stateMachine.RegisterState(new RCCState_Hover(stateMachine), RCCStateId.Hover);
		stateMachine.SetState(RCCStateId.Idle);
	}

	public void Update()
    {
		if (firstUpdate)
		{
			// Runs only on the first Update, so the replay opens at the minimum zoom before any
			// state changes it.
			Map.zoom = Map.minZoom;
			firstUpdate = false;
		}
		stateMachine.Update();
    }
}
