/*
 * A buildable, repeatable one-by-one wall structure whose defense grows with its level and
 * equipped items.
 */
using UnityEngine;
using Priralin;

public class DEObject_Wall : DEObject_Structure {

  public DEObject_Wall() {
    shape = new FShape_Rect(gridArea);
  }

  public override Vector2 gridArea { get { return Vector2.one; } }
  public override string objectTypeId { get {return "wall";} }
  public override string spreadsheetName { get {return "Structure_Wall";} }
  public override bool allowBuildMultiple { get { return true; } }
  /// <summary>
  /// Level 3 with items giving 2 power yields 5.
  /// </summary>
  public override int ComputeDefensePower() { return level + ComputePowerGivenByEquippedItems(); }
}
