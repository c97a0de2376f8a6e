/*
 * Wraps units as descriptors that keep their type, level and house id, and holds lists of them
 * that can be searched by unit object, totalled by housing space or counted by type.
 */
using System.Collections.Generic;

public class HousedUnit : DEObjectDescriptor {
    public DEObject_Unit obj;

    /// <summary>
    /// Returns null for a null unit. houseId uses the unit's own houseId when it is non-negative,
    /// falls back to its house object's id, and is -1 when neither is set.
    /// </summary>
    public static HousedUnit FromUnit(DEObject_Unit obj) {
        if (obj == null) {
            return null;
        }

        return new HousedUnit() {
            objectTypeId = obj.objectTypeId,
            level = obj.level,
            houseId = (obj.houseId >= 0) ? obj.houseId : 
                      ((obj.house != null) ? obj.house.id : -1),
            obj = obj
        };
    }
}

public class HousedUnits : DEObjectDescriptorList<HousedUnit> {
    #region Cache

    /// <summary>
    /// Housing space per type id; it is static, so all lists share it, and the first value read for
    /// a type serves every later lookup of that type.
    /// </summary>
    private static Dictionary<string, int> housingSpaceCache = new Dictionary<string, int>();

    #endregion

    #region Public Methods

    /// <summary>
    /// Matches by object reference, so a different instance of the same type is not found.
    /// </summary>
    public HousedUnit GetHousedUnit(DEObject_Unit unit) {
        for (int i = 0; i < this.Size(); i++) {
            if (this.GetAt(i).obj == unit) {
                return this.GetAt(i);
            }
        }

        return null;
    }

    public int CalcHousingSpace() {
        int accum = 0;

        for (int i = 0; i < this.Size(); i++) {
            if (this.GetAt(i) == null) {
                continue;
            }

            string objectTypeId = this.GetAt(i).objectTypeId;
            if (string.IsNullOrEmpty(objectTypeId)) {
                continue;
            }

            // On a cache miss, a unit is instantiated for the item if it has none, and that unit
            // stays attached to the item.
            if (!housingSpaceCache.ContainsKey(objectTypeId)) {
                // if this is an older list the obj likely wont be instantiated so do that now
                if (this.GetAt(i).obj == null) {
                    this.GetAt(i).obj = this.GetAt(i).InstantiateAsUnit();
                }

                housingSpaceCache.Add(objectTypeId, 
                                      this.GetAt(i).obj.spreadsheet.housingSpace);
            }

            accum += housingSpaceCache[objectTypeId];
        }

        return accum;
    }

    public int CountUnitsOfType(string objectTypeId) {
        int count = 0;
        
        for (int i = 0; i < this.Size(); i++) {
            var item = GetAt(i);

            if (item != null && item.objectTypeId == objectTypeId) {
                count++;
            }
        }
        
        return count;
    }

    #endregion
}
