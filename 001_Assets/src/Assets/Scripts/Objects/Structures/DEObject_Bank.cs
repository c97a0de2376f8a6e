/*
 * A 4 by 4 storage structure whose first storage slot, set after the base constructor runs, holds
 * cash.
 */
using UnityEngine;
using Priralin;

public class DEObject_Bank : DEObject_Storage {

  public override string objectTypeId { get {return "storageSilver";} }
  public override string spreadsheetName { get {return "Structure_Bank";} }

  public DEObject_Bank() : base() {
    shape = new FShape_Rect(new Vector2(4, 4));
    storages[0] = new DECurrencyStorage(DECurrencyType.Cash, this);
  }
}
