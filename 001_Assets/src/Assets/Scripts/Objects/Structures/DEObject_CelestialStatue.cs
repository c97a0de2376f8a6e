/*
 * A monument whose required leaderboard position is 10, showing the short celestial statue text in
 * the shop window.
 */
using UnityEngine;
using Priralin;

public class DEObject_CelestialStatue : DEObject_Monument {
  public DEObject_CelestialStatue() : base() {

  }

  public override string objectTypeId { get { return "celestialStatue"; } }
  public override string spreadsheetName { get {return "Structure_CelestialStatue";} }

  public override int requiredLeaderboardPosition { get { return 10; } }

  public override string GetShopWindowText() {
    // The text is looked up through UIText on each call.
    return UIText.Get("celestial_statue_short");
  } // GetShopWindowText
} // CelestialStatue
