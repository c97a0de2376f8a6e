/*
 * A four-by-four storage structure whose storage slot at index 1 holds BadBlue currency.
 */
using UnityEngine;
using Priralin;

public class DEObject_Warehouse : DEObject_Storage {

  public override string objectTypeId { get {return "storageLifeForce";} }
  public override string spreadsheetName { get {return "Structure_Warehouse";} }

  public DEObject_Warehouse() : base() {
    shape = new FShape_Rect(new Vector2(4, 4));
    // Overwrites any storage the base constructor placed at index 1.
    storages[1] = new DECurrencyStorage(DECurrencyType.BadBlue, this);
  }
}
