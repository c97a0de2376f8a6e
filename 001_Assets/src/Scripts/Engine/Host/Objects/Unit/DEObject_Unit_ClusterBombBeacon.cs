/*
 * A unit with a single state, registered as Idle. It cannot be targeted by ground units, sent to
 * other players or placed in defensive structures, and it skips the vertical position adjustment.
 */
using Priralin;
using UnityEngine;

public class DEObject_Unit_ClusterBombBeacon : DEObject_Unit
{
    public bool demoMode = false;

    public DEObject_Unit_ClusterBombBeacon()
    {
        // Idle is the only state this unit registers.
        this.stateMachine.RegisterState(new UnitState_ClusterBombBeacon_Idle(this), UnitStateId.Idle);

        this.SetState(UnitStateId.Idle);
    }

    public override string objectTypeId
    {
        get
        {
            return "cluster_bomb_beacon";
        }
    }

    public override string spreadsheetName
    {
        get
        {
            return "Unit_ClusterBombBeacon";
        }
    }

    public override bool isTargetableByGroundUnits
    {
        get
        {
            return false;
        }
    }

    public override bool canBeSentToOtherPlayers
    {
        get
        {
            return false;
        }
    }

    public override bool canPopulateDefensiveStructures
    {
        get
        {
            return false;
        }
    }

    protected override void VerticalPositionHack()
    {
        // none needed
    }
}
