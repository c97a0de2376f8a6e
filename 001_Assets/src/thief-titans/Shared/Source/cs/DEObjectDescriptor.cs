/*
 * Stores the identity of a game object (type id, level, house id and object id), turns it into and
 * back from keyed DEObjectData records, and builds live objects from it through DEObjectFactory.
 * DEObjectDescriptorList<T> keeps an ordered list of these descriptors and saves them as a size
 * key plus one indexed item key per entry. It also caches the total housing space of its entries.
 * Every change to the list sets a dirty flag, so the total is summed again only when it is next
 * read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ProtoBuf;


public class DEObjectDescriptor
{
    public string objectTypeId;
    public int level;
    public int houseId;
    /// <summary>
    /// A value of -1 means the descriptor carries no object id; ToData leaves it out and
    /// LoadFromData falls back to -1.
    /// </summary>
    public int objectId = -1;

    public DEObjectDescriptor()
    {
    }

    public static DEObjectDescriptor FromObject(DEObject obj)
    {
        if (obj == null)
            return null;

        // Only a DEObject_Unit has a house id to copy; any other object gets -1.
        return new DEObjectDescriptor()
        {
            objectId = obj.id,
            objectTypeId = obj.objectTypeId,
            level = obj.level,
            houseId = (obj is DEObject_Unit) ? (obj as DEObject_Unit).houseId : -1
        };
    }

    public virtual DEObjectData ToData()
    {
        DEObjectData data = new DEObjectData();
        data.SetString("objectTypeId", objectTypeId);
        data.SetInt("level", level);
        data.SetInt("houseId", houseId);

        // Negative ids are not written at all, so a descriptor without an id round-trips through
        // the default of -1 in LoadFromData.
        if (objectId >= 0)
            data.SetInt("objectId", objectId);
        
        // A level of zero or less is still saved, with a warning; LoadFromData clamps it back to 1
        // when it is read.
        if (level <= 0)
        {
            DEDebug.LogWarning("Saving level = " + level);
        }
        return data;
    }

    public static DEObjectDescriptor FromData(DEObjectData data)
    {
        DEObjectDescriptor unitDescriptor = new DEObjectDescriptor();
        if (unitDescriptor.LoadFromData(data))
        {
            return unitDescriptor;
        }
        else
        {
            DEDebug.LogError("Failed restoring unit descriptor: " + data);
            return null;
        }
    }

    public virtual bool LoadFromData(DEObjectData data)
    {
        if (data != null)
        {
            objectTypeId = data.GetString("objectTypeId");
            objectId = data.GetInt("objectId", -1);
            level = data.GetInt("level");
            houseId = data.GetInt("houseId", -1);

            // A missing or empty type id makes the load fail, which makes FromData return null and
            // makes Restore skip that item.
            if (objectTypeId == null || objectTypeId.Length == 0)
            {
                DEDebug.LogError("Invalid objectTypeId");
                return false;
            }
            // For example, a stored level of 0 or -3 is loaded as level 1, and the load still
            // succeeds.
            if (level <= 0)
            {
                DEDebug.LogWarning("Invalid level: " + level + " setting level to 1");
                level = 1;
            }

            return true;
        }
        return false;
    }

    public override string ToString()
    {
        string result = "  --\n";
        result += "  objectTypeId=" + objectTypeId + "\n";
        result += "  level=" + level + "\n";
        result += "  houseId=" + houseId + "\n";
        result += "  objectId=" + objectId + "\n";
        return result;
    }

    public DEObject_Unit InstantiateAsUnit()
    {
        // The object id is not copied here, unlike in Instantiate. Hitpoints are restored only
        // after the level and house have been assigned.
        DEObject_Unit unit = (DEObjectFactory.Create(objectTypeId) as DEObject_Unit);
        if (unit == null)
        {
            DEDebug.LogError("Instantiate - Unable to instantiate objectTypeId=" + objectTypeId + " as Unit");
            return null;
        }
        unit.level = level;
        unit.houseId = houseId;
        unit.RestoreHitpoints();
        return unit;
    }
    public DEObject Instantiate()
    {
        DEObject obj = DEObjectFactory.Create(objectTypeId);
        if (obj == null)
        {
            DEDebug.LogError("Instantiate - Unable to instantiate objectTypeId=" + objectTypeId + " as Unit");
            return null;
        }
        obj.id = objectId;
        obj.level = level;
        obj.RestoreHitpoints();
        return obj;
    }
}


public class DEObjectDescriptorList<T> where T : DEObjectDescriptor, new()
{
    List<T> list = new List<T>();
    /// <summary>
    /// Holds the last computed housing total. The dirty flag below starts out true, so the first
    /// read of totalHousingSpaceUsed computes it.
    /// </summary>
    int cachedHousingSpace = 0;
    bool housingSpaceChanged = true;

    /// <summary>
    /// removes units instead of changing their level, which result in dead units being created and exploding.
    /// </summary>
    public int CapToCount(int maxCount)
    {
        int removedUnitCount = 0;
        // Entries are trimmed from the end, and a negative maxCount turns capping off. For
        // example, 5 entries with maxCount 3 drops the last 2 and returns 2.
        while (maxCount >= 0 && list.Count > maxCount)
        {
            list.RemoveAt(list.Count - 1);
            removedUnitCount++;
            housingSpaceChanged = true;
        }
        return removedUnitCount;
    }

    public virtual bool Restore(DEObjectData data)
    {
        if (data == null)
        {
            DEDebug.LogWarning("UnitDescriptorList<T>.Restore() - data is null");
            return false;
        }

        // The old contents are discarded even if some of the stored items then fail to load.
        list = new List<T>();
        int size = data.GetInt("unitDescriptorListSize");
        for (int i = 0; i < size; ++i)
        {
            T unitDescriptor = new T();
            // The keys unitDescriptorListItem0, unitDescriptorListItem1 and so on match the ones
            // Save writes.
            string key = "unitDescriptorListItem" + i;

            if (unitDescriptor.LoadFromData(data.GetData(key)))
            {
                list.Add(unitDescriptor);
            }
            else
            {
                DEDebug.LogWarning("Failed to restore housed unit: " + data.GetData(key));
            }
        }

        housingSpaceChanged = true;

        return true;
    }

    public virtual DEObjectData Save()
    {
        DEObjectData data = new DEObjectData();
        data.SetInt("unitDescriptorListSize", list.Count);

        for (int i = 0; i < list.Count; ++i)
        {
            data.SetData("unitDescriptorListItem" + i, list[i].ToData());
        }

        return data;
    }

    public int Size()
    {
        return list.Count;
    }

    public void Add(T item)
    {
        list.Add(item);

        housingSpaceChanged = true;
    }

    public void AddGrouped(T item)
    {
        // The new item goes right after the first entry of the same type, so entries of one type
        // stay together. For example, adding A to [A, B] gives [A, A, B]; with no match it is
        // appended.
        for(int itemIndex = 0; itemIndex < list.Count; itemIndex ++)
        {
            if(list[itemIndex] != null && list[itemIndex].objectTypeId == item.objectTypeId)
            {
                list.Insert(itemIndex + 1, item);
                housingSpaceChanged = true;
                return;
            }
        }

        list.Add(item);
        housingSpaceChanged = true;
    }

    public T GetAt(int index)
    {
        return list[index];
    }

    public void RemoveAt(int index)
    {
        list.RemoveAt(index);

        housingSpaceChanged = true;
    }

    public override string ToString()
    {
        string result = string.Empty;
        foreach (DEObjectDescriptor descriptor in list)
        {
            result += descriptor.ToString();
        }
        return result;
    }

    public IEnumerator<T> GetEnumerator()
    {
        return list.GetEnumerator();
    }

    public bool HasUnit(DEObjectDescriptor d, bool removeIt)
    {
        for(int i = 0; i < list.Count; i ++)
        {
            T o = list[i];
            // Only the level and the type id are compared; houseId and objectId are ignored, and
            // only the first match is removed.
            if(o.level == d.level && o.objectTypeId == d.objectTypeId)
            {
                if(removeIt)
                {
                    RemoveAt(i);
                }
                return true;
            }
        }
        return false;
    }

    public int totalHousingSpaceUsed
    {
        get
        {
            // The sum is computed again only after a change to the list has set the dirty flag.
            if (housingSpaceChanged)
            {
                cachedHousingSpace = ComputeUsedHousingSpace();
                housingSpaceChanged = false;
            }
            return cachedHousingSpace;
        }
    }

    public bool Remove(T o)
    {
        // A null item is ignored and leaves the cache as it is.
        if (o != null)
        {
            housingSpaceChanged = true;
            return list.Remove(o);
        }
        return false;
    }

    public void RemoveAll()
    {
        housingSpaceChanged = true;
        list.Clear();
    }

    int ComputeUsedHousingSpace()
    {
        int housingSpaceUsed = 0;
        for(int u = 0; u < list.Count; u ++)
        {
            DEObjectDescriptor r = (DEObjectDescriptor)list[u];
            // Null entries are skipped and add no housing space.
            if(r == null)
            {
                continue;
            }
            housingSpaceUsed += DEObject_Unit.GetHousingSpace(r.objectTypeId, r.level);
        }
        return housingSpaceUsed;
    }
}
