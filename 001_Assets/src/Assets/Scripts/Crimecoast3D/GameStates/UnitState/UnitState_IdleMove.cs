/*
 * Walks a unit along an A* path to an idle spot and reports arrival through a replaceable
 * callback. OnStart asks selectIdlePositionFunc for a destination, which by default is the house
 * slot for a housed unit. It falls back to StandIdle when no destination is given and to
 * MoveToAttack when no path is found. Update follows the waypoints one at a time and calls
 * reachDestinationFunc when they run out, which by default switches to StandIdle.
 */
using System.Collections.Generic;
using Priralin;
using UnityEngine;

public class UnitState_IdleMove : UnitState {
    public const int instanceId = StateId.IdleMove;
    private List<Waypoint> wayPoints;
    private float movementPerCycle;
    /// <summary>
    /// Public so other code can swap the destination picker or the arrival action.
    /// reachDestinationFunc is built with +=, so handlers added later run after the default one.
    /// </summary>
    public SelectIdlePositionFunc selectIdlePositionFunc;
    public ReachDestinationFunc reachDestinationFunc;

    public UnitState_IdleMove(DEObject_Unit owner) : base(owner) {
        selectIdlePositionFunc = SelectNewIdleTargetPosition;
        reachDestinationFunc += DefaultReachDestinationFunc;
    }

    public override void OnStart(int previousState) {
        movementPerCycle = owner.spreadsheet.movementPerCycle;

        Vector3 pos;
        if (selectIdlePositionFunc(owner, out pos)) {
            wayPoints = AStarSolver.FindWaypoints_Attack(owner.world.navigationGrid, owner.position2D, pos, false, true, true);
            if (wayPoints == null) {
                SetState((int)StateType.MoveToAttack);
                return;
            }

            Vector2 delta = wayPoints[0].GetPosition() - owner.position2D;
            owner.animPlayer.SetAnim("move", delta);
        }
        else {
            SetState((int)StateType.StandIdle);
        }
    }

    public override void OnEnd(int nextState) {
        wayPoints = null;
    }

    public delegate bool SelectIdlePositionFunc(DEObject_Unit owner, out Vector3 pos);
    public delegate void ReachDestinationFunc();

    /// <summary>
    /// Only a housed unit gets a destination: the house position plus the house's relative slot for
    /// it. Otherwise pos is the current position, and false sends OnStart to StandIdle.
    /// </summary>
    public static bool SelectNewIdleTargetPosition(DEObject_Unit owner, out Vector3 pos) {
        if (owner.house != null) {
            pos = owner.house.position3D + owner.house.GetRelativeIdlePositionForHousedUnit(owner);
            return true;
        }

        pos = owner.position3D;
        return false;
    }

    public override void Update() {
        if (owner.hitPoints <= 0.0f) {
            SetState((int)StateType.Dead);
            return;
        }

        // A missing or empty path counts as arrival.
        if (wayPoints == null || wayPoints.Count == 0) {
            reachDestinationFunc();
            return;
        }

        Vector2 pos = owner.position2D;
        Vector2 moveVector = (wayPoints[0].GetPosition() - pos);
        // When the current waypoint is within reach it is dropped and the unit heads for the next
        // one in the same Update, so no update is spent standing still.
        if (moveVector.sqrMagnitude <= movementPerCycle * 1.1f) {
            wayPoints.RemoveAt(0);
            if (wayPoints.Count == 0) {
                reachDestinationFunc();
                return;
            }
        }

        moveVector = DEMath.MakeLength(moveVector, movementPerCycle);
        owner.SetPosition(pos + moveVector);
        owner.animPlayer.UpdateFacing(wayPoints[0].GetPosition() - owner.position2D);
    }

    private void DefaultReachDestinationFunc() {
        SetState((int)StateType.StandIdle);
    }
}
