/*
 * A once-per-world monument unlocked by ten showdown tourney victories, with no held-time display
 * and no state updates.
 */
using UnityEngine;
using Priralin;

public class DEObject_WilderStatue : DEObject_Monument {
  public DEObject_WilderStatue() : base() {

  }

  public override string objectTypeId { get { return "wilderStatue"; } }
  public override string spreadsheetName { get {return "Structure_WilderStatue";} }

  public override int requiredLeaderboardPosition { get { return 0; } }

  protected override bool displayTimeHeld { get { return false; } }

  public override string GetShopWindowText() {
    return UIText.Get("wilder_statue");
  } // GetShopWindowText

  /// <summary>
  /// True blocks building: with none built and 9 victories it still returns true, and only at 10 or
  /// more does it return false.
  /// </summary>
  public override bool HasMaxQuantityBeenReached() {
    if (world.CountObjectsWithId(objectTypeId) > 0) return true;
    if (world.gameStats1.showdownTourneyVictories < 10) return true; // ten wilds victories earns you wilder's glory
    return false;
  } // HasMaxQuantityBeenReached

  protected override void UpdateMonumentState() {
    // nothing more to do
  }
} // WilderStatue
