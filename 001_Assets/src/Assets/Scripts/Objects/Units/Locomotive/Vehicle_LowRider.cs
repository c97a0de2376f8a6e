/*
 * Defines the low rider vehicle, which fires machine gun shots from alternating sides and launches
 * missiles. Its FindTarget spreads same-side low riders across targets. It first collects the
 * other friendly low riders, and every structure stage then skips objects one of them already
 * targets. Firing records the world update count so firedMachineGun can report a shot for one
 * frame on either side. PopulateInfoGrid adds missile power to the info lines.
 */
using System.Collections.Generic;
using UnityEngine;
using Priralin;


public class DEObject_Vehicle_LowRider : DEObject_Vehicle {
  /// <summary>
  /// Exposed squared as maxAttackDistanceSq, which gives 36.
  /// </summary>
  public const float maxAttackDistance = 6;

  public override string objectTypeId { get { return "lowrider"; } }
  public override string spreadsheetName { get { return "Vehicle_LowRider"; } }
  public override string startSoundEffect { get { return "game_lowrider_start"; } } 

  public int updateCount { get; private set; }
  private int frameMachineGunShot;         // the frame the last machine gun was fired
  public Vector3 lastMachineGunShotOrigin; // last fired machine gun shot origin relative to current position

  public DEObject_Vehicle_LowRider() : base() {
    stateMachine.RegisterState(new UnitState_LowRider_Idle(this), UnitStates.Idle);
    // Edit mode gets its own instance of the idle state class.
    stateMachine.RegisterState(new UnitState_LowRider_Idle(this), UnitStates.IdleEditMode);
    stateMachine.RegisterState(new UnitState_Vehicle_IdleMove(this), UnitStates.IdleMove);
    stateMachine.RegisterState(new UnitState_Vehicle_Dead(this), UnitStates.Dead);
    stateMachine.RegisterState(new UnitState_LowRider_Deploy(this), UnitStates.Deploy);
    stateMachine.RegisterState(new UnitState_LowRider_Pursue(this), UnitStates.PursueTarget);
    stateMachine.RegisterState(new UnitState_Vehicle_RetreatWait(this), UnitStates.RetreatWait);
    stateMachine.RegisterState(new UnitState_Vehicle_RetreatPursue(this), UnitStates.RetreatPursue);
    stateMachine.RegisterState(new UnitState_LowRider_Attack(this), UnitStates.AttackingWithFacing);
    // Waving off and emoting use the plain base UnitState.
    stateMachine.RegisterState(new UnitState(this), UnitStates.WavingOff);
    stateMachine.RegisterState(new UnitState(this), UnitStates.Emoting);
    SetState(UnitStates.Idle);
  }

  public static float maxAttackDistanceSq { get { return maxAttackDistance * maxAttackDistance; } }
  /// <summary>
  /// True when the world's update count is within one of the shot frame; a shot at update 100 reads
  /// true at 99, 100 and 101.
  /// </summary>
  public bool firedMachineGun { get { return DEMath.Abs(world.updateCount - frameMachineGunShot) <= 1; } }

  /// <summary>
  /// Reads otherLowRiders, which is filled only at the start of FindTarget. Its result therefore
  /// holds only inside the filters that FindTarget passes to the world.
  /// </summary>
  private bool HasAnotherLowRiderGotTarget(DEObject target) {
    for (int i = 0; i < otherLowRiders.Count; i++) {
      if (otherLowRiders[i].targetObject == target) return true;
    }
    return false;
  } // HasAnotherLowRiderGotTarget

  /// <summary>
  /// Reused across calls and cleared at each FindTarget; it holds the same-side low riders other
  /// than this one.
  /// </summary>
  private List<DEObject_Vehicle_LowRider> otherLowRiders = new List<DEObject_Vehicle_LowRider>();

  /// <summary>
  /// Because claimed targets are skipped, this can return null while living structures remain, if
  /// each of them is already another low rider's target.
  /// </summary>
  public override DEObject FindTarget() {
    // find other low riders so we can try to avoid targeting the same object
    otherLowRiders.Clear();
    for (int i = 0; i < world.UnitCount(); i++) {
      var l = world.GetUnitByIndex(i) as DEObject_Vehicle_LowRider;
      if (l == null || l == this || l.friendly != this.friendly) continue;
      otherLowRiders.Add(l);
    }

    // prioritize targeting enemy air units
    DEObject target = null;
    for (int i = 0; i < world.UnitCount(); i++) {
      // Takes the first living enemy chopper in unit order, not the closest, and ignores other low
      // riders' targets, so several low riders can share it.
      var u = world.GetUnitByIndex(i) as DEObject_Unit_Air_Airplane_Propeller_Chopper;
      if (u != null && u.friendly != friendly && u.hitPoints > 0) {
        target = u; break;
      }
    }

    // prioritize targeting range defense structures
    if (target == null) {
      target = world.FindClosestNonConnectionObjectMatchingCriteria(position2D, delegate(DEObject_RangeDefenseStructure s) {
        if (s.hitPoints <= 0 || !s.isTargetableByGroundUnits) return false;
        return !HasAnotherLowRiderGotTarget(s);
      });
    }

    // prioritize targeting currency
    if (target == null) {
      target = world.FindClosestNonConnectionObjectMatchingCriteria(position2D, delegate(DEObject_Structure structure) {
        if (structure.hitPoints <= 0 || !structure.isTargetableByGroundUnits) return false;
        if (structure is DEObject_Warehouse || structure is DEObject_Bank) {
          return !HasAnotherLowRiderGotTarget(structure);
        }
        return false;
      });
    }

    // target extractor after currency structures
    if (target == null) {
      target = world.FindClosestNonConnectionObjectMatchingCriteria(position2D, delegate(DEObject_Extractor o) {
        if (o.hitPoints <= 0 || !o.isTargetableByGroundUnits) return false;
        return !HasAnotherLowRiderGotTarget(o);
      });
    }

    // target mansion after extractors
    if (target == null) {
      target = world.RetrieveFirst<DEObject_Mansion>();
      if (target != null && target.hitPoints <= 0) target = null;
      if (HasAnotherLowRiderGotTarget(target)) target = null;
    }

    // attack remaining structures
    if (target == null) {
      target = world.FindClosestNonConnectionObjectMatchingCriteria(position2D, delegate(DEObject_Structure o) {
        if (o.hitPoints <= 0 || !o.isTargetableByGroundUnits) return false;
        return !HasAnotherLowRiderGotTarget(o);
      });
    }

    return target;
  } // FindTarget
  /// <summary>
  /// Rotates the unit x axis by the current facing; if the rotation fails it logs an error and
  /// falls back to (1, 0).
  /// </summary>
  public Vector2 CalcFacingOffset() {
    var vec = new Vector2(1, 0);
    if (animPlayer.RotateByFacing(ref vec)) return vec;
    DEDebug.LogError("Unable to compute facing!");
    return new Vector2(1, 0);
  }

  public override void Update() {
    base.Update();
    updateCount++;
  } // Update
  
  private int shotCount;
  /// <summary>
  /// Builds the muzzle point in local space, with z lowered for the south-east and north-east
  /// facings. y switches sides each shot: odd shots get -0.25 and even shots +0.25. The point is
  /// then rotated by facing and the world position is added. The shot's damage is computed against
  /// the target at firing time.
  /// </summary>
  public void FireMachineGunAtTarget() {
    shotCount++;
    frameMachineGunShot = world.updateCount;
    lastMachineGunShotOrigin = new Vector3(0.95f, 0, 0.5f); // forward and up a bit
    if (animPlayer.currentAnimFacing == Facing.SouthEast) lastMachineGunShotOrigin.z = 0.3f;
    if (animPlayer.currentAnimFacing == Facing.NorthEast) lastMachineGunShotOrigin.z = 0.4f;
    lastMachineGunShotOrigin.y = (shotCount % 2 == 0) ? 0.25f : -0.25f; // left-right
    animPlayer.RotateByFacing(ref lastMachineGunShotOrigin);
    lastMachineGunShotOrigin += position3D;

    AudioManager.Play("game_machine_gun_fire", this);

    DEObject_Projectile shot = new DEObject_Projectile_Shot();
    shot.owner = this;
    shot.target = targetObject;
    shot.damageCaused = CalcDamagePerAttack(targetObject);
    shot.SetPosition(lastMachineGunShotOrigin);
    world.AddObject(shot);
  }

  public void FireMissileAtTarget() {
    // The missile takes its yaw from the facing angle, its damage from the missileDamage column
    // (default 0) and its start point from a facing-rotated offset.
    var unit = DEObject_Unit_Air_Airplane_AAMissile.Launch(this, targetObject, CalcMissileStartingYaw(), spreadsheet.GetInt("missileDamage", 0), CalcMissileOrigin(), friendly, world);
    unit.destroyOnGroundImpact = false;
    unit.friendly = friendly;
    unit.SetState(UnitStates.AttackPose);
  }
  private float CalcMissileStartingYaw() {
    float angle;
    animPlayer.FacingToAngle(out angle);
    return angle;
  }

  private Vector3 CalcMissileOrigin() {
    var offset = new Vector3(-0.1f, 0, 1);
    animPlayer.RotateByFacing(ref offset);
    return position3D + offset;
  }

  public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade, int upgradeItemIndex) {
    base.PopulateInfoGrid(addContentLine, forUpgrade, upgradeItemIndex);

    addContentLine(null, null, true);

    // missile power
    if (forUpgrade && upgradeItemIndex < 0) {
      var valueAtCurrentLevel = spreadsheet.GetInt("missileDamage", 0);
      // Raises level by one to read the next level's missileDamage, then restores it. The value
      // read depends on level, so the decrement must come before anything else uses level.
      ++level;
      var valueAtNextLevel = spreadsheet.GetInt("missileDamage", 0);
      --level;
      addContentLine(UIText.Get("lowrider_missile_power"), UpgradeDeltaDelegate(valueAtCurrentLevel, valueAtNextLevel), false);
    } else {
      // The value is read when the delegate runs, not when the line is added.
      addContentLine(UIText.Get("lowrider_missile_power"), delegate() {
        return spreadsheet.GetInt("missileDamage", 0).ToString();
      }, false);
    }
  } // PopulateInfoGrid
} // class DEObject_Vehicle_LowRider
