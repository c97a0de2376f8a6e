using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class UnitState_Toucan_PlanNextStep : UnitState_Airplane
{
    public UnitState_Toucan_PlanNextStep(DEObject_Unit_Air owner)
    : base(owner)
    {
    }
    
    private List<Vector3> wayPoints;

    public int currentWaypoint = -1;

    public override void OnStart(int previousStateId)
    {
        base.OnStart(previousStateId);

        if(owner.world.battleMode == false)
        {
            SetState((int)UnitStateId.Standby);
            return;
        }

        if(owner.world.retreatStarted == true && owner.friendly == false)
        {
            // Defending toucans will move to retreating behavior as soon
            // as their owner retreats!
            SetState((int)UnitStateId.Toucan_Retreat);
            return;
        }

        if(owner.targetObject == null || owner.targetObject.hitPoints <= 0f)
        {
            SelectTarget();
        }

        if(owner.targetObject == null || owner.world.battleEndedConditionReached == true)
        {
            // Could not find a valid target, or the battle has already ended.
            // Retreat!
            SetState((int)UnitStateId.Toucan_Retreat);
            return;
        }
        
        if (wayPoints == null || currentWaypoint >= wayPoints.Count)
        {
            RecomputeWaypoints();

            if(currentWaypoint < 0)
            {
                // Need to prime some positions if starting now
                Vector3 diff = wayPoints[1] - wayPoints[0];
                airplane.yaw = DEMath.VectorAngleDegrees(diff);
                airplane.SetPosition(wayPoints[0] - diff * 2);
            }

            currentWaypoint = 0;
        }

        SetTargetPosition(wayPoints[currentWaypoint]);
        SetState((int)UnitStateId.Toucan_PursuePosition);

        currentWaypoint++;
    }

    public void SelectTarget()
    {
        Vector2 referencePosition = owner.position2D;

        if (owner.targetObject != null)
        {
            referencePosition = owner.targetObject.position2D;
        }

        List<DEObject> currentTargets = new List<DEObject>();

        // Build a list of already assigned targets to prevent duplicates (so
        // they'll attack as a pair instead)
        for(int mailIndex = 0; mailIndex < owner.world.UnitCount(); mailIndex++)
        {
            DEObject_Unit_Air_Airplane_Propeller_Toucan mail = owner.world.GetUnitByIndex(mailIndex) as DEObject_Unit_Air_Airplane_Propeller_Toucan;
            if(mail != null && mail != owner && mail.friendly == owner.friendly && mail.targetObject != null && mail.targetObject.hitPoints > 0f)
            {
                currentTargets.Add(mail.targetObject);
            }
        }

        System.Func<DEObject, bool, bool> isValidTarget = (o, allowSameTarget) => 
        {
            if(o.hitPoints <= 0f)
            {
                return false;
            }

            if(o is DEObject_Wall || o is DEObject_Removable || o is DEObject_Unit)
            {
                // Invisible Gaboon won't be attacked! Unit AI was getting into a loop
                // chasing friendlies, nothing clever about that thing :(
                return false;
            }

            if(o.isTargetableByGroundUnits == false)
            {
                // Objects ground units can't target are skipped by toucans too
                return false;
            }

            if(o is DEObject_Unit && (o as DEObject_Unit).friendly == owner.friendly)
            {
                return false;
            }

            if(allowSameTarget == false && currentTargets.Contains(o) == true)
            {
                return false;
            }

            return true;
        };
        
        if(owner.targetObject != null)
        {
            owner.targetObject = owner.world.FindClosestNonConnectionObjectMatchingCriteria<DEObject>(
                referencePosition,
                o => isValidTarget(o, false));
        }

        if(owner.targetObject == null)
        {
            // Couldn't find a target that would not result in a duplicate...
            // Well let's find a target regardless!
            owner.targetObject = owner.world.FindClosestNonConnectionObjectMatchingCriteria<DEObject>(
                referencePosition,
                o => isValidTarget(o, true));
        }

        if(owner.targetObject is DEObject_Mansion)
        {
            // Mansion has higher priority than all other buildings, but if
            // there is an alternative target nearby, attack that instead.
            DEObject oldTargetObject = owner.targetObject;

            owner.targetObject = owner.world.FindClosestNonConnectionObjectMatchingCriteria<DEObject>(
                referencePosition,
                o => isValidTarget(o, false));
            
            if(owner.targetObject == null)
            {
                owner.targetObject = oldTargetObject;
            }
        }

        if(owner.targetObject != null)
        {
            UIControl effect = UISystem.CreateControl("target_object_effect");
            Vector2 pos = Map.MapToUI(owner.targetObject.position2D);
            effect.MakeInfoUnique().offset = pos.x + "," + pos.y;
            ((UIControl_Container)Map.mapRoot).Add(effect, true, -1);
        }
    }

    public void RecomputeWaypoints()
    {
        wayPoints = new List<Vector3>();

        Vector2 fortressPos = new Vector2(25f, 25f);
        Vector2 targetPos = owner.targetObject.position2D;
        Vector2 diff = fortressPos - targetPos;

        if(diff.sqrMagnitude < 0.01f)
        {
            diff = Vector2.left;
        }

        diff.Normalize();

        Vector3 a = targetPos - diff * 30.5f;
        Vector3 b = targetPos - diff * 25.5f;
        Vector3 c = targetPos - diff * 24f;
        Vector3 d = targetPos - diff * 9.5f;

        a.z = 8f;
        b.z = 8f;
        c.z = 7f;
        d.z = 3f;
        
        wayPoints.Add(a);
        wayPoints.Add(b);
        wayPoints.Add(c);
        wayPoints.Add(d);
    }
    
    public void DebugRenderWayPoints()
    {
        for (int i = 0; wayPoints != null && i < wayPoints.Count - 1; i++)
        {
            Vector3 start = wayPoints[i];
            Vector3 end = wayPoints[i + 1];
            {
                Vector3 diff = end - start;
                float l = diff.magnitude;
                diff.Normalize();

                for (float s = 0; s < l; s += 1.25f)
                {
                    Vector3 point = start + diff * s;
                    DebugRender.DrawTile(point, s == 0 ? Color.red : Color.white);

                    point.z = 0;
                    DebugRender.DrawTile(point, Color.black);
                }
            }
        }
    }
    
    private void SetTargetPosition(Vector3 pos)
    {
        UnitState_Airplane_PursuePosition chase = owner.stateMachine.GetState((int)UnitStateId.Toucan_PursuePosition) as UnitState_Airplane_PursuePosition;
        if(chase != null)
        {
            chase.targetPosition = pos;
        }
    }

    public override void Update()
    {
        base.Update();

        {
            DEDebug.Log("Shouldn't be here.");
        }
    }
}

public class UnitState_Toucan_PursuePosition : UnitState_Airplane_PursuePosition
{
    public UnitState_Toucan_PursuePosition(DEObject_Unit_Air_Airplane airplane)
    : base(airplane)
    {
    }

    private Vector3 previousTargetPosition = Vector3.zero;

    public override void OnStart(int previousStateId)
    {
        base.OnStart(previousStateId);

        if(owner != null && owner.targetObject != null)
        {
            previousTargetPosition = owner.targetObject.position3D;
        }
    }

    public override void Update()
    {
        base.Update();

        DEObject_Unit_Air_Airplane_Propeller_Toucan toucan = owner as DEObject_Unit_Air_Airplane_Propeller_Toucan;
        if(toucan == null || toucan.targetObject == null)
        {
            return;
        }

        if(toucan.targetObject.hitPoints <= 0f)
        {
            // Target was destroyed!
            // Pick a new target and try to hit that instead, if it is nearby!
            UnitState_Toucan_PlanNextStep next = toucan.stateMachine.GetState((int)UnitStateId.Toucan_PlanNextStep) as UnitState_Toucan_PlanNextStep;
            next.SelectTarget();

            if(toucan.targetObject == null)
            {
                // No new target, we're done here!
                return;
            }

            // Recompute waypoints now that we have a new target ...
            // Current waypoint was already committed to, so reduce index by one so
            // we'll attempt to re-reach that point as well
            next.RecomputeWaypoints();
            next.currentWaypoint--;

            // Re-enter the plan state, so the toucan's target position will be updated
            SetState((int)UnitStateId.Toucan_PlanNextStep);
            return;
        }
    }
}

public class UnitState_Toucan_Retreat : UnitState_Airplane
{
    public UnitState_Toucan_Retreat(DEObject_Unit_Air owner)
    : base(owner)
    {
    }

    public override void Update()
    {
        base.Update();
        
        (airplane as DEObject_Unit_Air_Airplane_Propeller).input = Vector2.zero;
        
        if(owner.hitPoints > 0f)
        {
            if(owner.position2D.x > 70 ||
               owner.position2D.y > 90 ||
               owner.position2D.x < -40 ||
               owner.position2D.y < -20)
            {
                (owner.renderObject as RenderObject_Airplane_Toucan)?.FadeOutEngineSound();
                owner.RemoveFromWorld();
            }
        }
    }
}
