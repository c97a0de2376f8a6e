/*
 * Stores typed values (strings, ints, floats, longs, nested objects, byte arrays) under integer
 * hashes of string keys, and converts the whole tree to and from a compact byte layout or a Base64
 * string. Setters hash the key and create the matching dictionary on first use. Getters hash the
 * same key and fall back to a default, and some of them also look in other dictionaries. Composite
 * types such as Vector2, Color, DateTime and DateTimeOffset are spread over several entries or a
 * nested object built from these primitives. ToBytes writes a version byte and then each object's
 * sections behind a bitmask byte; FromBytes reads the version and dispatches to the reader whose
 * section order mirrors that writer. Reflection helpers map an object's public fields and
 * properties onto entries named after them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;

/// <summary>
/// A bag of typed values keyed by hashed strings; nested DEObjectData values make it a tree that
/// serializes recursively.
/// </summary>
[System.Serializable]
public class DEObjectData
{
    /// <summary>
    /// Current layout number. ToBytes writes this same value, 1, as its leading byte, and
    /// FromBytes_V1 reads that layout.
    /// </summary>
    const int dataLayoutVersion = 1;

    /// <summary>
    /// Each dictionary is keyed by DEJenkinsHash.ComputeHash of the caller's string key, so the key
    /// text itself is not kept and cannot be listed back. Every dictionary stays null until the
    /// first value of its type is set or read in.
    /// </summary>
    public Dictionary<int, string> strings;
    public Dictionary<int, int> ints;
    public Dictionary<int, float> floats;
    public Dictionary<int, long> longs;
    /// <summary>
    /// Nested objects; WriteBytes and FromBytes_V1 recurse into these, so the serialized form is a
    /// tree of objects, each with its own control byte.
    /// </summary>
    public Dictionary<int, DEObjectData> dataDict;
    /// <summary>
    /// Raw byte arrays. SetBytes stores the caller's array reference as given, while MergeWith
    /// stores clones.
    /// </summary>
    public Dictionary<int, byte[]> byteArrays;

    // Tmp Variables
    static DEAllocator<List<byte>> byteListPool = new DEAllocator<List<byte>>((l) => { l.Clear(); });    
	/// <summary>
	/// Static pools shared by all instances: the list pool, whose lambda clears each list, gathers
	/// bytes while reading byte arrays, and the key-pair array pool holds strings while
	/// WriteBytes_V0 sorts them.
	/// </summary>
	static DEArrayAllocator<KeyValuePair<int, string>> intStringKeyPairArrayPool = new DEArrayAllocator<KeyValuePair<int, string>>();
	
    /// <summary>
    /// Drops every dictionary by setting it to null rather than clearing it, so the object becomes
    /// empty and later setters recreate dictionaries as needed.
    /// </summary>
    public void RemoveAll()
    {
        strings = null;
        ints = null;
        floats = null;
        longs = null;
        dataDict = null;
        byteArrays = null;
    }

    /// <summary>
    /// True when each of the six dictionaries is null or has no entries; a null dictionary and an
    /// empty one are treated alike.
    /// </summary>
    public bool isEmpty
    {
        get
        {
            if (strings != null && strings.Count > 0) return false;
            else if (floats != null && floats.Count > 0) return false;
            else if (ints != null && ints.Count > 0) return false;
            else if (longs != null && longs.Count > 0) return false;
            else if (dataDict != null && dataDict.Count > 0) return false;
            else if (byteArrays != null && byteArrays.Count > 0) return false;
            else return true;
        }
    }

    /// <summary>
    /// Looks in all six dictionaries for the hash of key, so a hit says nothing about which type is
    /// stored; null or empty keys are never found.
    /// </summary>
    public bool ContainsKey(string key)
    {
        if (key == null || key.Length == 0) return false;

        int hash = DEJenkinsHash.ComputeHash(key);

        if (strings != null && strings.ContainsKey(hash)) return true;
        else if (floats != null && floats.ContainsKey(hash)) return true;
        else if (ints != null && ints.ContainsKey(hash)) return true;
        else if (longs != null && longs.ContainsKey(hash)) return true;
        else if (dataDict != null && dataDict.ContainsKey(hash)) return true;
        else if (byteArrays != null && byteArrays.ContainsKey(hash)) return true;

        return false;
    }

    /// <summary>
    /// Removes the key from every dictionary instead of stopping at the first hit, because one key
    /// may be set under several types; for example, SetInt and SetString with the same key fill two
    /// dictionaries. Returns true if any removal happened.
    /// </summary>
    public bool RemoveKey(string key)
    {
        if (key == null || key.Length == 0) return false;

        int hash = DEJenkinsHash.ComputeHash(key);
        bool removed = false;

        if (strings != null && strings.Remove(hash)) removed = true;
        if (ints != null && ints.Remove(hash)) removed = true;
        if (longs != null && longs.Remove(hash)) removed = true;
        if (dataDict != null && dataDict.Remove(hash)) removed = true;
        if (byteArrays != null && byteArrays.Remove(hash)) removed = true;

        if (floats != null && floats.Remove(hash))
        {
            removed = true;

            // Remove any matching float data, as the data may have been stored for
            // Vector2 data.
            // See SetVector2/GetVector2
            hash = DEJenkinsHash.ComputeHash(key + "_deobjectDataV2Y");
            floats.Remove(hash);
        }

        return removed;
    }

    /// <summary>
    /// Returns a new list of the hashes of all nested-object keys, in dictionary enumeration order;
    /// the list is empty, not null, when there are none. Pair it with GetDataByKeyHash to walk
    /// children whose string keys are unknown.
    /// </summary>
    public List<int> GetAllDataKeyHashes()
    {
        List<int> keys = new List<int>();

        if (dataDict != null)
        {
            foreach (var kvp in dataDict)
            {
                keys.Add(kvp.Key);
            }
        }

        return keys;
    }

    /// <summary>
    /// Looks up a nested object by a hash already computed, such as one from GetAllDataKeyHashes;
    /// returns null when absent.
    /// </summary>
    public DEObjectData GetDataByKeyHash(int keyHash)
    {	
        if (dataDict != null && dataDict.ContainsKey(keyHash)) return dataDict[keyHash];
        return null;
    }

    /// <summary>
    /// Copies every entry of other into this object, creating dictionaries as needed; on a shared
    /// hash, other's value replaces this one's, with an optional warning. Nested DEObjectData
    /// values are stored by reference, so both objects then share them, whereas byte arrays are
    /// cloned. Returns false only for a null other.
    /// </summary>
    public bool MergeWith(DEObjectData other, bool warnOnDuplicates)
    {
        if (other == null) return false;

        if (other.strings != null)
        {
            if (strings == null) strings = new Dictionary<int, string>();

            foreach (KeyValuePair<int, string> kvp in other.strings)
            {
                if (strings.ContainsKey(kvp.Key) == false)
                {
                    strings.Add(kvp.Key, kvp.Value);
                }
                else
                {
                    if (warnOnDuplicates)
                    {
                        DEDebug.LogWarning("DEObjectData.MergeWith() - Item '" + kvp.Key + "' already in object data. It will be replaced.");
                    }
					
                    strings[kvp.Key] = kvp.Value;
                }
            }
        }

        if (other.floats != null)
        {
            if (floats == null) floats = new Dictionary<int, float>();

            foreach (KeyValuePair<int, float> kvp in other.floats)
            {
                if (floats.ContainsKey(kvp.Key) == false)
                {
                    floats.Add(kvp.Key, kvp.Value);
                }
                else
                {
                    if (warnOnDuplicates) DEDebug.LogWarning("DEObjectData.MergeWith() - Item '" + kvp.Key + "' already in object data. It will be replaced.");
                    floats[kvp.Key] = kvp.Value;
                }
            }
        }

        if (other.ints != null)
        {
            if (ints == null) ints = new Dictionary<int, int>();

            foreach (KeyValuePair<int, int> kvp in other.ints)
            {
                if (ints.ContainsKey(kvp.Key) == false)
                {
                    ints.Add(kvp.Key, kvp.Value);
                }
                else
                {
                    if (warnOnDuplicates) DEDebug.LogWarning("DEObjectData.MergeWith() - Item '" + kvp.Key + "' already in object data. It will be replaced.");
                    ints[kvp.Key] = kvp.Value;
                }
            }
        }

        if (other.longs != null)
        {
            if (longs == null) longs = new Dictionary<int, long>();

            foreach (KeyValuePair<int, long> kvp in other.longs)
            {
                if (longs.ContainsKey(kvp.Key) == false)
                {
                    longs.Add(kvp.Key, kvp.Value);
                }
                else
                {
                    if (warnOnDuplicates) DEDebug.LogWarning("DEObjectData.MergeWith() - Item '" + kvp.Key + "' already in object data. It will be replaced.");
                    longs[kvp.Key] = kvp.Value;
                }
            }
        }

        if (other.dataDict != null)
        {
            if (dataDict == null) dataDict = new Dictionary<int, DEObjectData>();

            foreach (KeyValuePair<int, DEObjectData> kvp in other.dataDict)
            {
                if (dataDict.ContainsKey(kvp.Key) == false)
                {
                    dataDict.Add(kvp.Key, kvp.Value);
                }
                else
                {
                    if (warnOnDuplicates) DEDebug.LogWarning("DEObjectData.MergeWith() - Item (DEObjectData) already in object data. It will be replaced.");
                    dataDict[kvp.Key] = kvp.Value;
                }
            }
        }

        if (other.byteArrays != null)
        {
            if (byteArrays == null) byteArrays = new Dictionary<int, byte[]>();

            foreach (KeyValuePair<int, byte[]> kvp in other.byteArrays)
            {
                if (byteArrays.ContainsKey(kvp.Key) == false)
                {
                    // Clone gives this object its own array, so later writes to other's bytes do
                    // not show through here.
                    byteArrays.Add(kvp.Key, (byte[])kvp.Value.Clone());
                }
                else
                {
                    if (warnOnDuplicates) DEDebug.LogWarning("DEObjectData.MergeWith() - Item '" + kvp.Key + "' already in object data. It will be replaced.");
                    byteArrays[kvp.Key] = (byte[])kvp.Value.Clone();
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Deep copy made by a full round trip through the current byte layout, so nested objects and
    /// arrays become new instances while all key hashes are preserved.
    /// </summary>
    public DEObjectData GetCopy()
    {
        return FromBytes(ToBytes());
    }

    /// <summary>
    /// Returns the same hashes as GetAllDataKeyHashes: a new list of nested-object key hashes,
    /// empty when dataDict is null.
    /// </summary>
    public List<int> GetAllDataKeysHashes()
    {	
        List<int> dataKeyHashes = new List<int>();

        if (dataDict != null)
            foreach (KeyValuePair<int, DEObjectData> kvp in dataDict) dataKeyHashes.Add(kvp.Key);

        return dataKeyHashes;
    }

    /// <summary>
    /// Grid-style key formed as col_row; for example, col 3 and row 7 give "3_7". SetString(col,
    /// row) and GetString(col, row) use the same form.
    /// </summary>
    public bool ContainsKey(int col, int row)
    {
        return ContainsKey(col + "_" + row);
    }

    /// <summary>
    /// Reads longs first and then ints, widening the int, so a value stored with SetInt can be read
    /// as a long. A null or empty key returns defaultValue.
    /// </summary>
    public long GetLong(string key, long defaultValue)
    {
        if (key == null || key.Length == 0) return defaultValue;

        int hash = DEJenkinsHash.ComputeHash(key);

        if (longs != null && longs.ContainsKey(hash)) return longs[hash];
        if (ints != null && ints.ContainsKey(hash)) return ints[hash];

        return defaultValue;
    }

    public long GetLong(string key)
    {
        return GetLong(key, 0L);
    }

    /// <summary>
    /// Only ints is consulted, so a value stored under the same key with SetLong or SetFloat is not
    /// seen and defaultValue is returned. Bools stored by SetBool read back as 0 or 1.
    /// </summary>
    public int GetInt(string key, int defaultValue)
    {
        if (key == null || key.Length == 0) return defaultValue;

        int hash = DEJenkinsHash.ComputeHash(key);

        if (ints != null && ints.ContainsKey(hash)) return ints[hash];

        return defaultValue;
    }

    public int GetInt(string key)
    {
        return GetInt(key, 0);
    }

    /// <summary>
    /// Overwrites any earlier int under the same hash; null or empty keys are ignored without any
    /// message.
    /// </summary>
    public void SetInt(string key, int i)
    {
        if (key != null && key.Length > 0)
        {
            int hash = DEJenkinsHash.ComputeHash(key);

            if (ints == null) ints = new Dictionary<int, int>();
            ints[hash] = i;
        }
    }

    public void SetLong(string key, long l)
    {
        if (key != null && key.Length > 0)
        {
            int hash = DEJenkinsHash.ComputeHash(key);

            if (longs == null) longs = new Dictionary<int, long>();
            longs[hash] = l;
        }
    }

    /// <summary>
    /// Stores the array reference as given, so later changes made by the caller show in this
    /// object; a null array is stored as a null entry.
    /// </summary>
    public void SetBytes(string key, byte[] bytes)
    {
        if (key != null && key.Length > 0)
        {
            int hash = DEJenkinsHash.ComputeHash(key);

            if (byteArrays == null) byteArrays = new Dictionary<int, byte[]>();
            byteArrays[hash] = bytes;
        }
    }

    /// <summary>
    /// Returns the stored array itself, not a copy, or null when the key is empty or missing, or
    /// when no arrays exist.
    /// </summary>
    public byte[] GetBytes(string key)
    {
        if (key == null || key.Length == 0) return null;
        if (byteArrays == null) return null;
        int hash = DEJenkinsHash.ComputeHash(key);
        if (byteArrays.ContainsKey(hash)) return byteArrays[hash];
        return null;
    }

    /// <summary>
    /// Only the stored value 1 reads as true; any other int, such as 2 or -1, reads as false, and
    /// ints written with SetInt under this key are read the same way.
    /// </summary>
    public bool GetBool(string key, bool defaultValue)
    {
        if (key == null || key.Length == 0) return defaultValue;
        if (ints == null) return defaultValue;

        int hash = DEJenkinsHash.ComputeHash(key);

        if (ints.ContainsKey(hash)) return ints[hash] == 1;

        return defaultValue;
    }

    public bool GetBool(string key)
    {
        return GetBool(key, false);
    }

    /// <summary>
    /// Stores true as 1 and false as 0 in ints, which WriteBytes then packs into the one-byte
    /// section.
    /// </summary>
    public void SetBool(string key, bool b)
    {
        if (key != null && key.Length > 0)
        {
            int hash = DEJenkinsHash.ComputeHash(key);

            if (ints == null) ints = new Dictionary<int, int>();
            ints[hash] = b ? 1 : 0;
        }
    }

    /// <summary>
    /// Searches strings first and then each other dictionary, converting the first hit with
    /// ToString; the first match wins, so a key set both as string and int returns the string. A
    /// nested object comes back as its Base64 encoding through the ToString override.
    /// </summary>
    public string GetString(string key, string defaultValue)
    {
        if (key == null || key.Length == 0) return defaultValue;

        int hash = DEJenkinsHash.ComputeHash(key);

        if (strings != null && strings.ContainsKey(hash)) return strings[hash];
        if (ints != null && ints.ContainsKey(hash)) return ints[hash].ToString();
        if (floats != null && floats.ContainsKey(hash)) return floats[hash].ToString();
        if (longs != null && longs.ContainsKey(hash)) return longs[hash].ToString();
        if (dataDict != null && dataDict.ContainsKey(hash)) return dataDict[hash].ToString();
        if (byteArrays != null && byteArrays.ContainsKey(hash)) return byteArrays[hash].ToString();

        return defaultValue;
    }

    public string GetString(string key)
    {
        return GetString(key, string.Empty);
    }

    /// <summary>
    /// Stores s under the hash of key, replacing any earlier string; null or empty keys are
    /// ignored.
    /// </summary>
    public void SetString(string key, string s, bool checkChars)
    {
        if (key != null && key.Length > 0)
        {
            int hash = DEJenkinsHash.ComputeHash(key);

            if (strings == null) strings = new Dictionary<int, string>();
            strings[hash] = s;
        }
    }

    public void SetString(string key, string s)
    {
        SetString(key, s, true);
    }

    /// <summary>
    /// A color becomes a nested object with float entries r, g, b and a, stored under key through
    /// SetData and replacing any nested object already there.
    /// </summary>
    public void SetColor(string key, Color c)
    {
        DEObjectData colorData = new DEObjectData();
        colorData.SetFloat("r", c.r);
        colorData.SetFloat("g", c.g);
        colorData.SetFloat("b", c.b);
        colorData.SetFloat("a", c.a);

        SetData(key, colorData);
    }

    public Color GetColor(string key)
    {
        return GetColor(key, Color.black);
    }

    /// <summary>
    /// Reads the nested object that SetColor wrote; when nothing is nested under key, defaultValue
    /// is returned unchanged.
    /// </summary>
    public Color GetColor(string key, Color defaultValue)
    {
        DEObjectData colorData = GetData(key);

        if (colorData != null)
        {
            Color c = new Color(
                    colorData.GetFloat("r", defaultValue.r),
                    colorData.GetFloat("g", defaultValue.r),
                    colorData.GetFloat("b", defaultValue.r),
                    colorData.GetFloat("a", defaultValue.r)
                );
            return c;
        }

        return defaultValue;
    }

    /// <summary>
    /// Falls back to ints when no float exists and converts that int to float, so a value set with
    /// SetInt can be read here. For a key written with SetVector2, this returns the x component,
    /// which is stored under the plain key.
    /// </summary>
    public float GetFloat(string key, float defaultValue)
    {
        if (key == null || key.Length == 0) return defaultValue;

        int hash = DEJenkinsHash.ComputeHash(key);

        if (floats != null && floats.ContainsKey(hash)) return floats[hash];
        if (ints != null && ints.ContainsKey(hash)) return ints[hash];

        return defaultValue;
    }

    public float GetFloat(string key)
    {
        return GetFloat(key, 0f);
    }

    public void SetFloat(string key, float b)
    {
        if (key != null && key.Length > 0)
        {
            int hash = DEJenkinsHash.ComputeHash(key);

            if (floats == null) floats = new Dictionary<int, float>();
            floats[hash] = b;
        }
    }

    /// <summary>
    /// Both components must exist: if floats holds only the x entry, for example one set by
    /// SetFloat, defaultValue is returned. The y component lives under the hash of key plus a fixed
    /// suffix.
    /// </summary>
    public Vector2 GetVector2(string key, Vector2 defaultValue)
    {
        if (key == null || key.Length == 0 || floats == null) return defaultValue;

        int hashX = DEJenkinsHash.ComputeHash(key);
        int hashY = DEJenkinsHash.ComputeHash(key + "_deobjectDataV2Y");

        if (floats.ContainsKey(hashX) && floats.ContainsKey(hashY))
        {
            float x = floats[hashX];
            float y = floats[hashY];

            return new Vector2(x, y);
        }

        return defaultValue;
    }

    public Vector2 GetVector2(string key)
    {
        return GetVector2(key, Vector2.zero);
    }

    /// <summary>
    /// Writes x under the plain key's hash and y under the suffixed key's hash. RemoveKey deletes
    /// the y entry only when it finds the x entry in floats.
    /// </summary>
    public void SetVector2(string key, Vector2 v)
    {
        if (key != null && key.Length > 0)
        {
            int hashX = DEJenkinsHash.ComputeHash(key);
            int hashY = DEJenkinsHash.ComputeHash(key + "_deobjectDataV2Y");

            if (floats == null) floats = new Dictionary<int, float>();
            floats[hashX] = v.x;
            floats[hashY] = v.y;
        }
    }

    public void SetString(int col, int row, string s)
    {
        SetString(col + "_" + row, s);
    }

    /// <summary>
    /// Returns null, not an empty string, when the col_row key exists in none of the dictionaries;
    /// otherwise GetString may convert a value of another type.
    /// </summary>
    public string GetString(int col, int row)
    {
        string key = col + "_" + row;

        if (ContainsKey(key))
        {
            return GetString(key);
        }

        return null;
    }

    /// <summary>
    /// Stored as DateTime.Ticks in longs, so only the tick count is kept and the DateTimeKind is
    /// not.
    /// </summary>
    public void SetDate(string key, DateTime date)
    {
        SetLong(key, date.Ticks);
    }

    public DateTime GetDate(string key)
    {
        return GetDate(key, DateTime.MinValue);
    }

    /// <summary>
    /// A missing key yields defaultValue.Ticks, which converts back to defaultValue. A negative
    /// stored tick count cannot form a DateTime, so it is logged and defaultValue is returned.
    /// </summary>
    public DateTime GetDate(string key, DateTime defaultValue)
    {
        long ticks = GetLong(key, defaultValue.Ticks);

        if (ticks < 0)
        {
            DEDebug.LogError("Invalid date!");
            return defaultValue;
        }

        return new DateTime(ticks);
    }

    public void SetTimeSpan(string key, TimeSpan timeSpan)
    {
        SetLong(key, timeSpan.Ticks);
    }

    /// <summary>
    /// Rebuilds the value from two longs: the date ticks under key and the offset ticks under key +
    /// "_offset". Missing parts become DateTime.MinValue and a zero offset.
    /// </summary>
    public DateTimeOffset GetDateTimeOffset(string key)
    {
        DateTime date = GetDate(key);
        TimeSpan offset = GetTimeSpan(key + "_offset");

        return new DateTimeOffset(date, offset);
    }

    /// <summary>
    /// Stores dto.DateTime, the clock time without the offset applied, and stores the offset
    /// separately; GetDateTimeOffset recombines the two.
    /// </summary>
    public void SetDateTimeOffset(string key, DateTimeOffset dto)
    {
        SetDate(key, dto.DateTime);
        SetTimeSpan(key + "_offset", dto.Offset);
    }

    /// <summary>
    /// Ticks may be negative here, since TimeSpan allows negative durations; a missing key returns
    /// defaultValue.
    /// </summary>
    public TimeSpan GetTimeSpan(string key, TimeSpan defaultValue)
    {
        long ticks = GetLong(key, defaultValue.Ticks);
        return new TimeSpan(ticks);
    }

    public TimeSpan GetTimeSpan(string key)
    {
        return GetTimeSpan(key, TimeSpan.Zero);
    }

    /// <summary>
    /// Returns the stored nested object itself, so changes made to it alter this object too;
    /// returns null when absent.
    /// </summary>
    public DEObjectData GetData(string key)
    {
        if (key == null || key.Length == 0) return null;
        if (dataDict == null) return null;

        int hash = DEJenkinsHash.ComputeHash(key);

        if (dataDict.ContainsKey(hash)) return dataDict[hash];

        return null;
    }

    /// <summary>
    /// A null data removes any existing entry under key instead of storing null, so this method
    /// never leaves a null value in dataDict. The dictionary is still created even when the call
    /// only removes.
    /// </summary>
    public void SetData(string key, DEObjectData data)
    {
        if (key != null && key.Length > 0)
        {
            int hash = DEJenkinsHash.ComputeHash(key);

            if (dataDict == null) dataDict = new Dictionary<int, DEObjectData>();

            if (data != null)
            {
                dataDict[hash] = data;
            }
            else
            {
                if (dataDict.ContainsKey(hash)) dataDict.Remove(hash);
            }
        }
    }

    /// <summary>
    /// Counts consecutive keys name + "0", name + "1" and so on, of any stored type, stopping at
    /// the first gap; with item0, item1 and item3 present, it returns 2.
    /// </summary>
    public int CountItems(string name)
    {
        int i = 0;

        while (this.ContainsKey(name + i)) i++;

        return i;
    }

    /// <summary>
    /// Treats nested objects under keys "0", "1", … as a list and removes the one at index by
    /// shifting each later item down one slot, then deleting the last key. For items 0..3 and index
    /// 1, slot 1 gets item 2 and slot 2 gets item 3, then key 3 is removed and true is returned. If
    /// index is absent, nothing changes and false is returned.
    /// </summary>
    public bool RemoveIndexedDataItem(int index)
    {
        int nextIndex = index + 1;

        // Move all items back a spot in the series
        while (ContainsKey(index.ToString()) && ContainsKey(nextIndex.ToString()))
        {
            DEObjectData d;

            // If the next key holds no nested object, the shift stops with an error and false,
            // after any earlier slots have already been overwritten.
            d = GetData(nextIndex.ToString());

            if (d == null)
            {
                DEDebug.LogError("RemoveIndexedDataItem can only be used for indexed data elements. Object may be in an invalid state!!!");
                return false;
            }

            SetData((nextIndex - 1).ToString(), d);

            nextIndex++;
        }

        // After the loop, nextIndex - 1 is the last occupied index of the run. That slot now
        // duplicates the item before it, or it is the removed item itself when index was last, so
        // deleting it shortens the run by one.
        if (ContainsKey((nextIndex - 1).ToString()))
        {
            RemoveKey((nextIndex - 1).ToString());
            return true;
        }

        return false;
    }

    /// <summary>
    /// Base64 of the current byte layout; FromString reverses it.
    /// </summary>
    public override string ToString()
    {
        return System.Convert.ToBase64String(ToBytes());
    }

    /// <summary>
    /// Null or empty input returns null; otherwise the Base64 text is decoded and handed to
    /// FromBytes.
    /// </summary>
    public static DEObjectData FromString(string s)
    {
        if (s != null && s.Length > 0)
        {
            byte[] bytes;

            bytes = System.Convert.FromBase64String(s);
            return FromBytes(bytes);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Reads only the leading version byte, giving 0 or 1 for layouts this class writes, or -1 for
    /// null or empty input.
    /// </summary>
    public static int GetDataVersion(byte[] bytes)
    {
        if (bytes != null && bytes.Length > 0)
        {
            DEBufferReader reader = new DEBufferReader(bytes);

            byte dataVersion = reader.ReadByte();

            return dataVersion;
        }

        return -1;
    }

    /// <summary>
    /// The first byte selects the layout reader, and the reader object then carries its position
    /// through the nested recursive calls. Unknown versions are logged and null is returned.
    /// </summary>
    public static DEObjectData FromBytes(byte[] bytes)
    {
        if (bytes == null)
        {
            DEDebug.LogError("DEObjectData.FromBytes - bytes == null");
            return null;
        }

        if (bytes.Length <= 0)
        {
            DEDebug.LogError("DEObjectData.FromBytes - bytes.Length <= 0");
            return null;
        }

        DEObjectData data = null;

        DEBufferReader reader = new DEBufferReader(bytes);

        // The version byte is consumed here, so the V0 and V1 readers start at the root object's
        // control byte.
        byte dataVersion = reader.ReadByte();

        switch (dataVersion)
        {
            case 0:
                data = FromBytes_V0(reader);
                break;

            case 1:
                data = FromBytes_V1(reader);
                break;

            default:
                DEDebug.LogErrorWithStackTrace("Invalid DEObjectData Version: " + dataVersion + " unable to deserialize!");
                break;
        }

        return data;
    }

    /// <summary>
    /// Only 0 selects the old layout; any other number, including 1, produces the current one.
    /// </summary>
    public byte[] ToBytes(int versionFormat)
    {
        switch (versionFormat)
        {
            case 0:
                DEDebug.LogWarning("Encoding data in version 0");
                return ToBytes_V0();

            default:
                return ToBytes();
        }
    }

    /// <summary>
    /// Writes version byte 1 and then the root object. The writer comes from a pool and is released
    /// only after GetBytes has produced the result array.
    /// </summary>
    public byte[] ToBytes()
    {
        DEBufferWriter writer = DEBufferWriter.Get();

        writer.AddByte(1);

        WriteBytes(writer);

        byte[] bytes = writer.GetBytes();

        DEBufferWriter.Release(writer);

        return bytes;
    }

    /// <summary>
    /// Each object is written as a bitmask byte naming the sections present, followed by those
    /// sections in a fixed order: strings, ints outside 0..255, small ints, floats, longs, nested
    /// objects, byte arrays. FromBytes_V1 reads in exactly this order, so a change to one must be
    /// matched in the other. Null or empty dictionaries write nothing and leave their bit clear.
    /// </summary>
    void WriteBytes(DEBufferWriter writer)
    {
        // Save position, as we won't know which datatypes to save first
        // until after we iterate all of the data
        int placeholderBytePos = writer.GetBuffer().nextPos;
        byte contained = 0;

        // Write a place holder for the data contained byte
        writer.AddByte(contained);

        if (strings != null && strings.Count > 0)
        {
            // This is the count of UTF8 strings
            writer.AddInt(strings.Count);
            contained |= DataContained.UTF8Strings;

            foreach (KeyValuePair<int, string> kvp in strings)
            {
                writer.AddInt(kvp.Key);
                // Each string entry is a four-byte key hash followed by the writer's UTF8 encoding
                // of the value.
                writer.AddStringAsUTF8(kvp.Value);
            }
        }

        if (ints != null && ints.Count > 0)
        {
            List<KeyValuePair<int, int>> bigInts = null;
            List<KeyValuePair<int, int>> smallInts = null;

            // Sort off small ints so they can be saved as 1 byte instead of 4
            foreach (KeyValuePair<int, int> kvp in ints)
            {
                // Values 0 to 255 go to the one-byte section flagged Bytes; anything else,
                // negatives included, goes to the four-byte section. For values 5, 300 and -1, 5
                // takes one byte while 300 and -1 take four, and the control bits become Ints |
                // Bytes = 4 + 64 = 68.
                if (0 <= kvp.Value && kvp.Value <= byte.MaxValue)
                {
                    if (smallInts == null) smallInts = new List<KeyValuePair<int, int>>();
                    smallInts.Add(kvp);
                }
                else
                {
                    if (bigInts == null) bigInts = new List<KeyValuePair<int, int>>();
                    bigInts.Add(kvp);
                }
            }

            if (bigInts != null && bigInts.Count > 0)
            {
                writer.AddInt(bigInts.Count);
                contained |= DataContained.Ints;

                for (int i = 0; i < bigInts.Count; i++)
                {
                    writer.AddInt(bigInts[i].Key);
                    writer.AddInt(bigInts[i].Value);
                }
            }

            if (smallInts != null && smallInts.Count > 0)
            {
                writer.AddInt(smallInts.Count);
                contained |= DataContained.Bytes;

                for (int i = 0; i < smallInts.Count; i++)
                {
                    writer.AddInt(smallInts[i].Key);
                    writer.AddByte((byte)smallInts[i].Value);
                }
            }
        }

        if (floats != null && floats.Count > 0)
        {
            writer.AddInt(floats.Count);
            contained |= DataContained.Floats;

            foreach (KeyValuePair<int, float> kvp in floats)
            {
                writer.AddInt(kvp.Key);
                writer.AddFloat(kvp.Value);
            }
        }


        if (longs != null && longs.Count > 0)
        {
            writer.AddInt(longs.Count);
            contained |= DataContained.Longs;

            foreach (KeyValuePair<int, long> kvp in longs)
            {
                writer.AddInt(kvp.Key);
                writer.AddLong(kvp.Value);
            }
        }

        // Recursive data
        if (dataDict != null && dataDict.Count > 0)
        {
            // Children are written inline right after their key hash by recursing with the same
            // writer, each with its own control byte, so no length prefix is needed.
            writer.AddInt(dataDict.Count);
            contained |= DataContained.DataDicts;

            foreach (KeyValuePair<int, DEObjectData> kvp in dataDict)
            {
                writer.AddInt(kvp.Key);

                kvp.Value.WriteBytes(writer);
            }
        }
		
		if (byteArrays != null && byteArrays.Count > 0)
		{
            writer.AddInt(byteArrays.Count);
            contained |= DataContained.BytesArrays;

            foreach (var kvp in byteArrays)
			{
				writer.AddInt(kvp.Key);
                // Writes a length prefix and then the raw bytes, so the reader knows how many
                // bytes belong to this array.
                writer.AddInt(kvp.Value.Length);
                for (int i = 0; i < kvp.Value.Length; i++) 
                {
                    writer.AddByte(kvp.Value[i]);
                }
            }
		}

        // Go back and set a placeholder byte now that we know which data structures were added
        writer.GetBuffer().SetByteAtPos(placeholderBytePos, contained);
    }

    // VERSION 1
    static DEObjectData FromBytes_V1(DEBufferReader reader)
    {
        // Reads one object written by WriteBytes: the control byte decides which sections follow,
        // and each is read in the writer's order. A duplicate hash within a section overwrites the
        // earlier one.
        DEObjectData data = new DEObjectData();

        // Control byte holding one bit per section present, using the DataContained values.
        byte control = reader.ReadByte();

        // WriteBytes never sets the UTF16 flag; here it is only logged, and no UTF16 section is
        // read.
        if ((control & DataContained.UTF16Strings) != 0)
        {
            DEDebug.LogErrorWithStackTrace("V1 doesn't support UTF16 strings!");
        }

        if ((control & DataContained.UTF8Strings) != 0)
        {
            int count = reader.ReadInt();

            for (int i = 0; i < count; i++)
            {
                int key = reader.ReadInt();
                string s = reader.ReadStringStoredAsUTF8();

                if (data.strings == null) data.strings = new Dictionary<int, string>();

                data.strings[key] = s;
            }
        }

        if ((control & DataContained.Ints) != 0)
        {
            int count = reader.ReadInt();

            for (int i = 0; i < count; i++)
            {
                int key = reader.ReadInt();
                int val = reader.ReadInt();

                if (data.ints == null) data.ints = new Dictionary<int, int>();

                data.ints[key] = val;
            }
        }

        // This section holds the small ints that WriteBytes split off. They are widened back into
        // the same ints dictionary, so after reading, nothing shows which section a value came
        // from.
        if ((control & DataContained.Bytes) != 0)
        {
            int count = reader.ReadInt();

            for (int i = 0; i < count; i++)
            {
                int key = reader.ReadInt();
                int val = reader.ReadByte();

                if (data.ints == null) data.ints = new Dictionary<int, int>();

                data.ints[key] = val;
            }
        }

        if ((control & DataContained.Floats) != 0)
        {
            int count = reader.ReadInt();

            for (int i = 0; i < count; i++)
            {
                int key = reader.ReadInt();
                float val = reader.ReadFloat();

                if (data.floats == null) data.floats = new Dictionary<int, float>();

                data.floats[key] = val;
            }
        }

        if ((control & DataContained.Longs) != 0)
        {
            int count = reader.ReadInt();

            for (int i = 0; i < count; i++)
            {
                int key = reader.ReadInt();
                long val = reader.ReadLong();

                if (data.longs == null) data.longs = new Dictionary<int, long>();

                data.longs[key] = val;
            }
        }

        if ((control & DataContained.DataDicts) != 0)
        {
            int count = reader.ReadInt();

            for (int i = 0; i < count; i++)
            {
                int key = reader.ReadInt();

                // The recursive call consumes exactly one child's bytes from the shared reader,
                // leaving it positioned at the next key hash.
                DEObjectData innerData = FromBytes_V1(reader);

                if (data.dataDict == null) data.dataDict = new Dictionary<int, DEObjectData>();

                data.dataDict[key] = innerData;
            }
        }

        if ((control & DataContained.BytesArrays) != 0)
        {
            int count = reader.ReadInt();

            for (int i = 0; i < count; i++)
            {
                int key = reader.ReadInt();
                int length = reader.ReadInt();

                // The pooled list gathers length bytes, and ToArray copies them out before the
                // list goes back to the pool, so the stored array is separate from the pooled
                // list.
                List<byte> byteList = byteListPool.Get();
                for (int j = 0; j < length; j++)
                {
                    byteList.Add(reader.ReadByte());
                }

                if (data.byteArrays == null) data.byteArrays = new Dictionary<int, byte[]>();
                data.byteArrays[key] = byteList.ToArray();
                byteListPool.Release(ref byteList);
            }
        }

        return data;
    }


    /// <summary>
    /// Packs the floats into a byte array with a pooled writer and stores it through SetBytes, so
    /// the list lives in byteArrays and serializes as a byte array. Null lists are ignored.
    /// </summary>
    public void SetFloatList(string key, List<float> list)
    {
        if (list == null) return;

        DEBufferWriter writer = DEBufferWriter.Get();

        for (int i = 0; i < list.Count; i++)
        {
            writer.AddFloat(list[i]);
        }

        SetBytes(key, writer.GetBytes());
    }

    /// <summary>
    /// Reads floats four bytes at a time until fewer than four remain, so trailing bytes too short
    /// for a float are ignored. Returns null when no array is stored under key.
    /// </summary>
    public List<float> GetFloatList(string key)
    {
        byte[] bytes = GetBytes(key);

        if (bytes == null) return null;

        DEBufferReader reader = new DEBufferReader(bytes);

        List<float> list = new List<float>();

        while (reader.BytesLeft() >= 4)
        {
            list.Add(reader.ReadFloat());

        }

        return list;
    }


    // VERSION 0
    static DEObjectData FromBytes_V0(DEBufferReader reader)
    {
        // Reader for the version 0 layout. It uses the same section order as FromBytes_V1, except
        // that a UTF16 section may come before the UTF8 one, and both sections feed strings
        // through the legacy string readers.
        DEObjectData data = new DEObjectData();

        byte control = reader.ReadByte();

        if ((control & DataContained.UTF16Strings) != 0)
        {
            int count = reader.ReadInt();

            for (int i = 0; i < count; i++)
            {
                int key = reader.ReadInt();
                string s = reader.ReadStringStoredAsUnicode_Legacy();


                if (data.strings == null) data.strings = new Dictionary<int, string>();

                data.strings[key] = s;
            }
        }

        if ((control & DataContained.UTF8Strings) != 0)
        {
            int count = reader.ReadInt();

            for (int i = 0; i < count; i++)
            {
                int key = reader.ReadInt();
                string s = reader.ReadStringStoredAsUTF8_Legacy();

                if (data.strings == null) data.strings = new Dictionary<int, string>();

                data.strings[key] = s;
            }
        }

        if ((control & DataContained.Ints) != 0)
        {
            int count = reader.ReadInt();

            for (int i = 0; i < count; i++)
            {
                int key = reader.ReadInt();
                int val = reader.ReadInt();

                if (data.ints == null) data.ints = new Dictionary<int, int>();

                data.ints[key] = val;
            }
        }

        if ((control & DataContained.Bytes) != 0)
        {
            int count = reader.ReadInt();

            for (int i = 0; i < count; i++)
            {
                int key = reader.ReadInt();
                int val = reader.ReadByte();

                if (data.ints == null) data.ints = new Dictionary<int, int>();

                data.ints[key] = val;
            }
        }

        if ((control & DataContained.Floats) != 0)
        {
            int count = reader.ReadInt();

            for (int i = 0; i < count; i++)
            {
                int key = reader.ReadInt();
                float val = reader.ReadFloat();

                if (data.floats == null) data.floats = new Dictionary<int, float>();

                data.floats[key] = val;
            }
        }

        if ((control & DataContained.Longs) != 0)
        {
            int count = reader.ReadInt();

            for (int i = 0; i < count; i++)
            {
                int key = reader.ReadInt();
                long val = reader.ReadLong();

                if (data.longs == null) data.longs = new Dictionary<int, long>();

                data.longs[key] = val;
            }
        }

        if ((control & DataContained.DataDicts) != 0)
        {
            int count = reader.ReadInt();

            for (int i = 0; i < count; i++)
            {
                int key = reader.ReadInt();

                // Nested objects in a version 0 stream are themselves version 0, so the recursion
                // stays in this reader.
                DEObjectData innerData = FromBytes_V0(reader);

                if (data.dataDict == null) data.dataDict = new Dictionary<int, DEObjectData>();

                data.dataDict[key] = innerData;
            }
        }

        if ((control & DataContained.BytesArrays) != 0)
        {
            int count = reader.ReadInt();

            for (int i = 0; i < count; i++)
            {
                int key = reader.ReadInt();
                int length = reader.ReadInt();

                List<byte> byteList = byteListPool.Get();
                for (int j = 0; j < length; j++)
                {
                    byteList.Add(reader.ReadByte());
                }

                if (data.byteArrays == null) data.byteArrays = new Dictionary<int, byte[]>();
                data.byteArrays[key] = byteList.ToArray();
                byteListPool.Release(ref byteList);
            }
        }

        return data;
    }

    /// <summary>
    /// Writes version byte 0 and then the root in the old layout; ToBytes(0) calls this.
    /// </summary>
    public byte[] ToBytes_V0()
    {
        DEBufferWriter writer = DEBufferWriter.Get();

        writer.AddByte(0);

        WriteBytes_V0(writer);

        byte[] bytes = writer.GetBytes();

        DEBufferWriter.Release(writer);

        return bytes;
    }

    /// <summary>
    /// Uses the same layout as WriteBytes except for strings: each string goes to the UTF8 section
    /// when the legacy check accepts it, and otherwise to a UTF16 section written first. The order
    /// here must stay in step with FromBytes_V0.
    /// </summary>
    void WriteBytes_V0(DEBufferWriter writer)
    {
        // Save position, as we won't know which datatypes to save first
        // until after we iterate all of the data
        int placeholderBytePos = writer.GetBuffer().nextPos;
        byte contained = 0;

        // Write a place holder for the data contained byte
        writer.AddByte(contained);

        if (strings != null)
        {
            // Sort off utf16 with round trip utf8 friendly strings
            // This is fairly efficient storage wise
            int num16 = 0;
            int num8 = 0;
            // Both arrays are requested at length 1 and double when full; for example, a third
            // UTF8 string grows pairs8 from 2 to 4. num8 and num16 count the slots in use.
            var pairs8 = intStringKeyPairArrayPool.Get(1);
            var pairs16 = intStringKeyPairArrayPool.Get(1);

            // We need regular arrays to iterate with a for loop
            foreach (KeyValuePair<int, string> kvp in strings)
            {
                // Strings the legacy check rejects are written with the legacy UTF16 encoding
                // instead.
                if (DEBufferWriter.CanBeRepresentedAsUTF8_Legacy(kvp.Value))
                {
                    if (pairs8.Length < num8 + 1) System.Array.Resize<KeyValuePair<int, string>>(ref pairs8, pairs8.Length * 2);
                    pairs8[num8] = kvp;
                    num8++;
                }
                else
                {
                    if (pairs16.Length < num16 + 1) System.Array.Resize<KeyValuePair<int, string>>(ref pairs16, pairs16.Length * 2);
                    pairs16[num16] = kvp;
                    num16++;
                }
            }

            // UTF16 strings
            if (num16 > 0)
            {
                writer.AddInt(num16);
                contained |= DataContained.UTF16Strings;

                for (int i = 0; i < num16; i++)
                {
                    writer.AddInt(pairs16[i].Key);
                    writer.AddStringAsUnicode_Legacy(pairs16[i].Value);
                }
            }

            // UTF8 strings
            if (num8 > 0)
            {
                writer.AddInt(num8);
                contained |= DataContained.UTF8Strings;

                for (int i = 0; i < num8; i++)
                {
                    writer.AddInt(pairs8[i].Key);
                    writer.AddStringAsUTF8_Legacy(pairs8[i].Value);
                }
            }

            // Resize may have replaced the pooled array with a larger one, and passing by ref
            // hands back whichever array is held now.
            intStringKeyPairArrayPool.Release(ref pairs8);
            intStringKeyPairArrayPool.Release(ref pairs16);
        }


        if (ints != null && ints.Count > 0)
        {
            List<KeyValuePair<int, int>> bigInts = null;
            List<KeyValuePair<int, int>> smallInts = null;

            // Sort off small ints so they can be saved as 1 byte instead of 4
            foreach (KeyValuePair<int, int> kvp in ints)
            {
                if (0 <= kvp.Value && kvp.Value <= byte.MaxValue)
                {
                    if (smallInts == null) smallInts = new List<KeyValuePair<int, int>>();
                    smallInts.Add(kvp);
                }
                else
                {
                    if (bigInts == null) bigInts = new List<KeyValuePair<int, int>>();
                    bigInts.Add(kvp);
                }
            }

            if (bigInts != null && bigInts.Count > 0)
            {
                writer.AddInt(bigInts.Count);
                contained |= DataContained.Ints;

                for (int i = 0; i < bigInts.Count; i++)
                {
                    writer.AddInt(bigInts[i].Key);
                    writer.AddInt(bigInts[i].Value);
                }
            }

            if (smallInts != null && smallInts.Count > 0)
            {
                writer.AddInt(smallInts.Count);
                contained |= DataContained.Bytes;

                for (int i = 0; i < smallInts.Count; i++)
                {
                    writer.AddInt(smallInts[i].Key);
                    writer.AddByte((byte)smallInts[i].Value);
                }
            }
        }

        if (floats != null && floats.Count > 0)
        {
            writer.AddInt(floats.Count);
            contained |= DataContained.Floats;

            foreach (KeyValuePair<int, float> kvp in floats)
            {
                writer.AddInt(kvp.Key);
                writer.AddFloat(kvp.Value);
            }
        }

        if (longs != null && longs.Count > 0)
        {
            writer.AddInt(longs.Count);
            contained |= DataContained.Longs;

            foreach (KeyValuePair<int, long> kvp in longs)
            {
                writer.AddInt(kvp.Key);
                writer.AddLong(kvp.Value);
            }
        }

        // Recursive data
        if (dataDict != null && dataDict.Count > 0)
        {
            writer.AddInt(dataDict.Count);
            contained |= DataContained.DataDicts;

            foreach (KeyValuePair<int, DEObjectData> kvp in dataDict)
            {
                writer.AddInt(kvp.Key);

                // Recurses with the V0 writer, so the whole tree uses one layout.
                kvp.Value.WriteBytes_V0(writer);
            }
        }

        if (byteArrays != null && byteArrays.Count > 0)
        {
            writer.AddInt(byteArrays.Count);
            contained |= DataContained.BytesArrays;

            foreach (var kvp in byteArrays)
            {
                writer.AddInt(kvp.Key);
                writer.AddInt(kvp.Value.Length);
                for (int i = 0; i < kvp.Value.Length; i++)
                {
                    writer.AddByte(kvp.Value[i]);
                }
            }
        }

        // Go back and set a placeholder byte now that we know which data structures were added
        writer.GetBuffer().SetByteAtPos(placeholderBytePos, contained);
    }

    /// <summary>
    /// Bit flags for the control byte: each of the eight bits marks one section. Readers and
    /// writers of both versions share these values, so changing one breaks the reading of existing
    /// data.
    /// </summary>
    class DataContained
    {
        public const byte UTF8Strings = 1 << 0;
        public const byte UTF16Strings = 1 << 1;
        public const byte Ints = 1 << 2;
        public const byte Longs = 1 << 3;
        public const byte Floats = 1 << 4;
        public const byte DataDicts = 1 << 5;


        public const byte Bytes = 1 << 6;
        public const byte BytesArrays = 1 << 7;

    }


    /// <summary>
    /// Builds a flat object from obj's public instance fields and properties whose type is string,
    /// int, long, float, double, DateTime, TimeSpan or DateTimeOffset, keyed by member name.
    /// Members marked DEObjectData_DontSerialize are skipped, and other types are logged and
    /// skipped. A double is stored as float, so it keeps only float precision.
    /// </summary>
    public static DEObjectData ToObjectData<T>(T obj)
    {
        if (obj == null) return null;

        DEObjectData data = new DEObjectData();

        // Fields
        System.Reflection.FieldInfo[] fields = obj.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

        for (int i = 0; fields != null && i < fields.Length; i++)
        {
            var field = fields[i];
            if (field == null) continue;

            if (field.GetCustomAttribute<DEObjectData_DontSerialize>(true) != null) continue;

            if (field.FieldType == typeof(string)) data.SetString(field.Name, (string)field.GetValue(obj));
            else if (field.FieldType == typeof(int)) data.SetInt(field.Name, (int)field.GetValue(obj));
            else if (field.FieldType == typeof(long)) data.SetLong(field.Name, (long)field.GetValue(obj));
            else if (field.FieldType == typeof(float)) data.SetFloat(field.Name, (float)field.GetValue(obj));
            else if (field.FieldType == typeof(double)) data.SetFloat(field.Name, (float)(double)field.GetValue(obj));
            else if (field.FieldType == typeof(DateTime)) data.SetDate(field.Name, (DateTime)field.GetValue(obj));
            else if (field.FieldType == typeof(TimeSpan)) data.SetTimeSpan(field.Name, (TimeSpan)field.GetValue(obj));
            else if (field.FieldType == typeof(DateTimeOffset)) data.SetDateTimeOffset(field.Name, (DateTimeOffset)field.GetValue(obj));
            else DEDebug.LogError("ToObjectData<T> - Unhandled field name=" + field.Name + " type=" + field.FieldType.ToString());
        }


        // Properties
        System.Reflection.PropertyInfo[] properties = obj.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

        for (int i = 0; properties != null && i < properties.Length; i++)
        {
            var property = properties[i];
            if (property == null) continue;

            if (property.GetCustomAttribute<DEObjectData_DontSerialize>(true) != null) continue;

            // Properties are read through their getters; unlike FromObjectData, properties without
            // a setter are included here.
            if (property.PropertyType == typeof(string)) data.SetString(property.Name, (string)property.GetValue(obj, null));
            else if (property.PropertyType == typeof(int)) data.SetInt(property.Name, (int)property.GetValue(obj, null));
            else if (property.PropertyType == typeof(long)) data.SetLong(property.Name, (long)property.GetValue(obj, null));
            else if (property.PropertyType == typeof(float)) data.SetFloat(property.Name, (float)property.GetValue(obj, null));
            else if (property.PropertyType == typeof(double)) data.SetFloat(property.Name, (float)(double)property.GetValue(obj, null));
            else if (property.PropertyType == typeof(DateTime)) data.SetDate(property.Name, (DateTime)property.GetValue(obj, null));
            else if (property.PropertyType == typeof(TimeSpan)) data.SetTimeSpan(property.Name, (TimeSpan)property.GetValue(obj, null));
            else if (property.PropertyType == typeof(DateTimeOffset)) data.SetDateTimeOffset(property.Name, (DateTimeOffset)property.GetValue(obj, null));
            else DEDebug.LogError("ToObjectData<T> - Unhandled property name=" + property.Name + " type=" + property.PropertyType.ToString());
        }

        return data;
    }

    /// <summary>
    /// Fills a T from entries keyed by member name, using the same type list as ToObjectData. Keys
    /// missing from data give the getters' defaults: an empty string, 0, DateTime.MinValue or
    /// TimeSpan.Zero.
    /// </summary>
    public static T FromObjectData<T>(DEObjectData data) where T : new()
    {
        if (data == null) return default(T);

        // For a value type, default(T) is non-null and is boxed into obj, so reflection's SetValue
        // changes the boxed copy that (T)obj later unboxes. For a reference type, default(T) is
        // null, so new T() is created instead.
        object obj = default(T) != null ? default(T) : new T();

        // Iterate fields
        System.Reflection.FieldInfo[] fields = obj.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

        for (int i = 0; fields != null && i < fields.Length; i++)
        {
            var field = fields[i];
            if (field == null) continue;

            if (field.GetCustomAttribute<DEObjectData_DontSerialize>(true) != null) continue;

            if (field.FieldType == typeof(string)) field.SetValue(obj, data.GetString(field.Name));
            else if (field.FieldType == typeof(int)) field.SetValue(obj, data.GetInt(field.Name));
            else if (field.FieldType == typeof(long)) field.SetValue(obj, data.GetLong(field.Name));
            else if (field.FieldType == typeof(float)) field.SetValue(obj, data.GetFloat(field.Name));
            else if (field.FieldType == typeof(double)) field.SetValue(obj, (double)data.GetFloat(field.Name));
            else if (field.FieldType == typeof(DateTime)) field.SetValue(obj, data.GetDate(field.Name));
            else if (field.FieldType == typeof(TimeSpan)) field.SetValue(obj, data.GetTimeSpan(field.Name));
            else if (field.FieldType == typeof(DateTimeOffset)) field.SetValue(obj, data.GetDateTimeOffset(field.Name));
            else DEDebug.LogError("FromObjectData<T> - Unhandled field name=" + field.Name + " type=" + field.FieldType.ToString());
        }

        // Iterate properties
        System.Reflection.PropertyInfo[] properties = obj.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

        for (int i = 0; properties != null && i < properties.Length; i++)
        {
            var property = properties[i];
            if (property == null) continue;

            if (property.GetCustomAttribute<DEObjectData_DontSerialize>(true) != null) continue;
            // Properties without a public setter are skipped, since GetSetMethod() returns only
            // public setters.
            if (property.CanWrite == false || property.GetSetMethod() == null) continue;

            if (property.PropertyType == typeof(string)) property.SetValue(obj, data.GetString(property.Name), null);
            else if (property.PropertyType == typeof(int)) property.SetValue(obj, data.GetInt(property.Name), null);
            else if (property.PropertyType == typeof(long)) property.SetValue(obj, data.GetLong(property.Name), null);
            else if (property.PropertyType == typeof(float)) property.SetValue(obj, data.GetFloat(property.Name), null);
            else if (property.PropertyType == typeof(double)) property.SetValue(obj, (double)data.GetFloat(property.Name), null);
            else if (property.PropertyType == typeof(DateTime)) property.SetValue(obj, data.GetDate(property.Name), null);
            else if (property.PropertyType == typeof(TimeSpan)) property.SetValue(obj, data.GetTimeSpan(property.Name), null);
            else if (property.PropertyType == typeof(DateTimeOffset)) property.SetValue(obj, data.GetDateTimeOffset(property.Name), null);
            else DEDebug.LogError("FromObjectData<T> - Unhandled property name=" + property.Name + " type=" + property.PropertyType.ToString());
        }

        return (T)obj;
    }
}
