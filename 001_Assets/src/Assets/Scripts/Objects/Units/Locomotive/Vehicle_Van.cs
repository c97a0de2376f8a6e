/*
 * Defines the van that carries the attacking club's forces and chooses targets for them.
 * carriedUnits lazily takes the forces list from the attacker's club object and keeps it in
 * _carriedUnits; with no attacker it caches an empty list. FindTarget prefers the closest living
 * warehouse or bank, then a living mansion, then any targetable structure.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class DEObject_Vehicle_Van : DEObject_Vehicle {
  public override string objectTypeId { get { return "forcesdeployer"; } }
  public override string spreadsheetName { get { return "Vehicle_Van"; } }

  public DEObject_Vehicle_Van() : base() {
    stateMachine.RegisterState(new UnitState_Vehicle_Idle(this), UnitStates.Idle);
    stateMachine.RegisterState(new UnitState_Vehicle_IdleMove(this), UnitStates.IdleMove);
    stateMachine.RegisterState(new UnitState_Vehicle_Dead(this), UnitStates.Dead);
    stateMachine.RegisterState(new UnitState_Vehicle_Deploy(this), UnitStates.Deploy);
    stateMachine.RegisterState(new UnitState_Vehicle_Pursue(this), UnitStates.PursueTarget);
    stateMachine.RegisterState(new UnitState_Vehicle_RetreatWait(this), UnitStates.RetreatWait);
    stateMachine.RegisterState(new UnitState_Vehicle_RetreatPursue(this), UnitStates.RetreatPursue);
    stateMachine.RegisterState(new UnitState_Vehicle_PursuePosition(this), UnitStates.PursuePosition);
    SetState(UnitStates.Idle);
  }

  // the carried units are the forces the attacker's club deploys
  public override List<HousedUnit> carriedUnits {
    // The first non-null result is cached, so later reads ignore changes on the attacker's side.
    // When the attacker has no club object the getter logs an error and returns null without
    // caching, so each read tries again.
    get {
      if (_carriedUnits != null) return _carriedUnits;
      if (world.attacker != null) {
        var clubObj = world.attacker.RetrieveFirst<DEObject_Club>();
        if (clubObj != null) {
          _carriedUnits = clubObj.forcesToDeploy;
          if (_carriedUnits.Count <= 0) DEDebug.LogWarning("No units to deploy!");
          // Re-entering the getter returns the list that was just cached.
          return carriedUnits;
        } else {
          DEDebug.LogError("Deployed UnitState_IdleForcesDeployer but embassy does not exist");
        }
      } else {
        // show nothing if accessed from prebuilt estates
        _carriedUnits = new List<HousedUnit>();
        return _carriedUnits;
      }
      return null;
    }
  } // carriedUnits
  
  // target banks and warehouses before mansions
  public override DEObject FindTarget() {
    DEObject target = world.FindClosestNonConnectionObjectMatchingCriteria(position2D, delegate(DEObject_Structure o) {
      if (o.hitPoints <= 0 || !o.isTargetableByGroundUnits) return false;
      if (o is DEObject_Warehouse) return true;
      if (o is DEObject_Bank) return true;
      return false;
    });

    if (target == null) {
      // Uses the first mansion retrieved, only while it still has hit points.
      var mansion = world.RetrieveFirst<DEObject_Mansion>();
      if (mansion != null && mansion.hitPoints > 0) target = mansion;
    }

    // Fallback when no bank, warehouse or living mansion is found; null means no targetable
    // structure remains.
    if (target == null) {
      target = world.FindClosestNonConnectionObjectMatchingCriteria(position2D, delegate(DEObject_Structure o) {
        if (o.hitPoints <= 0 || !o.isTargetableByGroundUnits) return false;
        return true;
      });
    }

    return target;
  } // FindTarget
} // class DEObject_Vehicle_Van
