/*
 * Walks a ranged unit to a free firing spot on an arc around its target, then switches to
 * StandDistanceAttack. OnStart measures the unit's distance from the nearest point of the target's
 * shape. It tries spots at that same radius, rotated to either side, and takes the first one that
 * no other same-side attacker occupies or has reserved, that a straight tile walk can reach and,
 * when requireCleanShot is set, that has a clear shot. The chosen spot stays in targetPosition,
 * which other units in this state read so they do not pick it too. Update steps toward it each
 * cycle and hands over on arrival, or goes to Dead when hit points run out.
 */
using UnityEngine;

public class UnitState_DistanceAttackFormation : UnitState {
    /// <summary>
    /// Used both as the distance below which the unit counts as already at the target and as the
    /// spacing under which two attackers count as sharing a spot.
    /// </summary>
    private const float minDistanceForFormation = 0.5f;
    private const float formationLineSize = 8f;
    private const int formationLinePositions = 9;
    /// <summary>
    /// Read by other units' IsThereAnotherAttackingUnitAtPos while this unit walks, so it works as
    /// a reservation of the spot.
    /// </summary>
    private Vector2 targetPosition;
    private bool requireCleanShot;

    public UnitState_DistanceAttackFormation(DEObject_Unit owner, bool requireCleanShot) : base(owner) {
        this.requireCleanShot = requireCleanShot;
    }

    public override void OnStart(int previousState) {
        base.OnStart(previousState);

        // A unit with a house skips the formation search and attacks from where it is.
        if (owner.house != null) {
            SetState((int)StateType.StandDistanceAttack);
            return;
        }

        Vector2 closestPointOnTarget = owner.targetObject.shape.ClosestPoint(owner.position2D);
        Vector2 directionFromTargetToUnit = owner.position2D - closestPointOnTarget;

        // The formation is only needed when another attacker already stands on or is heading to
        // this unit's own spot; otherwise it attacks in place.
        if (directionFromTargetToUnit.sqrMagnitude < minDistanceForFormation * minDistanceForFormation || !IsThereAnotherAttackingUnitAtPos(owner.position2D)) {
            SetState((int)StateType.StandDistanceAttack);
            return;
        }

        float distanceFromTargetToUnit = directionFromTargetToUnit.magnitude;
        // totalAngle shrinks as the unit stands farther away: at 4 units it is 8 / (2 * 4) = 1, so
        // each of the 9 steps turns the offset by 1/9.
        float totalAngle = formationLineSize / (2.0f * distanceFromTargetToUnit);

        targetPosition = owner.position2D;

        // First try the ideal formation lines
        for (int iTry = 0; iTry < formationLinePositions * 2; ++iTry) {
            // Tries 0 to 8 test the ideal spots and tries 9 to 17 pick random offsets.
            if (iTry < formationLinePositions) {
                // Alternates sides with growing distance: tries 0 to 8 give offsets 1, -1, 2, -2,
                // 3, -3, 4, -4, 5, so offset 0, the unit's own spot, is never retried here.
                int offsetId = (iTry + 2) / 2 * ((iTry % 2) > 0 ? -1 : 1);
                float angle = totalAngle / formationLinePositions * offsetId;

                targetPosition = closestPointOnTarget + DEMath.Rotate(directionFromTargetToUnit, angle);
                // An occupied spot moves on to the next try, and a free spot is only taken if it
                // is also reachable and, when required, has a clear shot.
                if (IsThereAnotherAttackingUnitAtPos(targetPosition) == false) {
                    if (CanMoveInStraightLineTo(targetPosition) == false) {
                        continue;
                    }
                    if (requireCleanShot && owner.HasPositionGotClearShotToTarget(targetPosition) == false) {
                        continue;
                    }
                    break;
                }
            } else {
                // all ideal formation lines failed, try something random
                int offsetId = (-formationLinePositions / 2) + (int)owner.world.random.nextUint % (formationLinePositions + 1);
                float angle = totalAngle / formationLinePositions * offsetId;

                targetPosition = closestPointOnTarget + DEMath.Rotate(directionFromTargetToUnit, angle);

                if (CanMoveInStraightLineTo(targetPosition)) {
                    if (requireCleanShot && owner.HasPositionGotClearShotToTarget(targetPosition) == false) {
                        continue;
                    }

                    break;
                } else {
                    // An unreachable random spot falls back to the unit's own position, which the
                    // check after the loop reads as no spot found.
                    targetPosition = owner.position2D;
                }
            }
        }

        if (targetPosition == owner.position2D) {
            SetState((int)StateType.StandDistanceAttack);
            return;
        }

        // Only starts the move animation; Update does the stepping.
        owner.animPlayer.SetAnim("move", (targetPosition - owner.position2D));
    }

    /// <summary>
    /// Returns true when another unit on the same side, in StandDistanceAttack or this formation
    /// state, stands at or is heading to a point within minDistanceForFormation of pos. Null
    /// entries and the owner are skipped.
    /// </summary>
    private bool IsThereAnotherAttackingUnitAtPos(Vector2 pos) {
        DEGameState world = owner.world;

        for (int i = 0; i < world.UnitCount(); ++i) {
            DEObject_Unit unit = world.GetUnitByIndex(i);
            if (unit == null || unit == owner || unit.friendly != owner.friendly) {
                continue;
            }

            int stateid = unit.stateMachine.currentStateId;
            if (stateid != (int)StateType.StandDistanceAttack && stateid != (int)StateType.StandDistanceAttackFormation) {
                continue;
            }

            Vector2 targetPositionOfOtherUnit;
            // A unit still walking in this state is judged by its reserved targetPosition rather
            // than where it stands now, so two walkers do not claim the same spot.
            UnitState_DistanceAttackFormation otherState = unit.stateMachine.GetState(stateid) as UnitState_DistanceAttackFormation;
            if (otherState != null) {
                targetPositionOfOtherUnit = otherState.targetPosition;
            }
            else {
                targetPositionOfOtherUnit = unit.position2D;
            }

            if ((targetPositionOfOtherUnit - pos).sqrMagnitude < minDistanceForFormation * minDistanceForFormation) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Marches from the unit toward target in 0.05 steps and fails as soon as a step enters an
    /// unwalkable tile. Walkability is only looked up when the tile index changes.
    /// </summary>
    private bool CanMoveInStraightLineTo(Vector2 target) {
        float stepSize = 0.05f;
        Vector2 positionOnPath = owner.position2D;
        Vector2 step = (target - positionOnPath).normalized * stepSize;
        int tileIndexOnPath = -1;

        do {
            positionOnPath += step;

            // Check tile index changed
            int curTileIndex = Map.PositionToTileIndex(positionOnPath);
            if (curTileIndex != tileIndexOnPath) {
                if (owner.world.IsWalkable(curTileIndex) == false) {
                    return false;
                }

                tileIndexOnPath = curTileIndex;
            }

            Vector2 deltaToTarget = positionOnPath - target;
            // Stops once the squared distance to target is at most stepSize, that is within about
            // 0.22 (the square root of 0.05).
            if (deltaToTarget.sqrMagnitude <= stepSize) {
                break;
            }

        } while (true);

        return true;
    }

    public override void Update() {
        base.Update();

        if (owner.hitPoints <= 0.0f) {
            SetState((int)StateType.Dead);
            return;
        }

        float movementPerCycle = owner.spreadsheet.movementPerCycle;
        Vector2 pos = owner.position2D;

        Vector2 moveVector = (targetPosition - pos);
        // Arrival is when the squared distance is at most 1.1 times movementPerCycle: with
        // movementPerCycle 0.05 the unit stops within about 0.23 of targetPosition.
        if (moveVector.sqrMagnitude <= movementPerCycle * 1.1f) {
            SetState((int)StateType.StandDistanceAttack);
            return;
        }

        // Scales the step to exactly movementPerCycle, so the walking speed does not depend on the
        // distance left.
        moveVector = DEMath.MakeLength(moveVector, owner.spreadsheet.movementPerCycle);
        owner.SetPosition(pos + moveVector);
        owner.animPlayer.UpdateFacing(targetPosition - owner.position2D);
    }
}
