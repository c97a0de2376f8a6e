/*
 * Sets up the cop car vehicle. The constructor registers shared vehicle states plus a cop-car
 * pursue state with the state machine, then starts in Idle. FindTarget runs a fallback chain in
 * which each stage runs only if the previous one found nothing. The order is the closest living
 * enemy vehicle, then the closest living warehouse or bank, then a living mansion, then the
 * closest range defense structure, then any other targetable structure. It returns null once
 * nothing qualifies.
 */
using UnityEngine;
using Priralin;

public class DEObject_Vehicle_CopCar : DEObject_Vehicle {
  public override string objectTypeId { get { return "copcar"; } }
  public override string spreadsheetName { get { return "Vehicle_CopCar"; } }

  public DEObject_Vehicle_CopCar() : base() {
    stateMachine.RegisterState(new UnitState_Vehicle_Idle(this), UnitStates.Idle);
    stateMachine.RegisterState(new UnitState_Vehicle_IdleMove(this), UnitStates.IdleMove);
    stateMachine.RegisterState(new UnitState_Vehicle_Dead(this), UnitStates.Dead);
    stateMachine.RegisterState(new UnitState_Vehicle_Deploy(this), UnitStates.Deploy);
    stateMachine.RegisterState(new UnitState_CopCar_Pursue(this), UnitStates.PursueTarget);
    stateMachine.RegisterState(new UnitState_Vehicle_RetreatWait(this), UnitStates.RetreatWait);
    stateMachine.RegisterState(new UnitState_Vehicle_RetreatPursue(this), UnitStates.RetreatPursue);
    stateMachine.RegisterState(new UnitState_Vehicle_PursuePosition(this), UnitStates.PursuePosition);
    SetState(UnitStates.Idle);
  }

  public override DEObject FindTarget() {
    // prioritize targeting vehicles first
    DEObject target = world.FindClosestNonConnectionObjectMatchingCriteria(position2D, delegate(DEObject_Vehicle v) {
      // Only vehicles on the other side that still have hit points are accepted.
      if (v == null || v.friendly == this.friendly || v.hitPoints <= 0) return false;
      return true;
    });
    if (target == null) {
      // prioritize targeting moolah
      target = world.FindClosestNonConnectionObjectMatchingCriteria(position2D, delegate(DEObject_Structure s) {
        if (s.hitPoints <= 0 || !s.isTargetableByGroundUnits) return false;
        if (s is DEObject_Warehouse) return true;
        if (s is DEObject_Bank) return true;
        return false;
      });
    }

    // target mansions after banks and warehouses
    if (target == null) {
      // Takes the first mansion the world returns, not the closest, and skips it once it is
      // destroyed.
      DEObject_Mansion mansion = world.RetrieveFirst<DEObject_Mansion>();
      if (mansion != null && mansion.hitPoints > 0) target = mansion;
    }

    // target range defense structures after all other structures are destroyed
    if (target == null) {
      target = world.FindClosestNonConnectionObjectMatchingCriteria(position2D, delegate(DEObject_RangeDefenseStructure o) {
        if (o.hitPoints <= 0 || !o.isTargetableByGroundUnits) return false;
        return true;
      });
    }

    // Last resort; a null result here means no living, targetable structure remains.
    if (target == null) {
      target = world.FindClosestNonConnectionObjectMatchingCriteria(position2D, delegate(DEObject_Structure o) {
        if (o.hitPoints <= 0 || !o.isTargetableByGroundUnits) return false;
        return true;
      });
    }

    return target;
  } // FindTarget
} // class DEObject_Vehicle_CopCar
