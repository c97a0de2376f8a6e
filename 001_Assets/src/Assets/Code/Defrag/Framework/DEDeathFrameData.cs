/*
 * Records, per object id, the frame number at which that object died, and converts the record to
 * and from bytes through a list of DeathData pairs. Only the first death recorded for an id is
 * kept. Lookups return the NeverDies sentinel for ids that have no entry. FromBytes rebuilds an
 * instance by replaying each stored pair through RecordObjectDeath, so the first-wins rule also
 * holds for duplicate ids in the bytes.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class DEDeathFrameData
{
    public class DeathData
    {
      public DeathData(int objectId, int frameNumber)
      {
           this.objectId = objectId;
           this.frameNumber = frameNumber;
      }

      public DeathData()
      {
      }

      public int objectId;
      public int frameNumber;
    }

    /// <summary>
    /// Sentinel values returned by GetDeathFrameForObject: -2 when the dictionary is null, -1 when
    /// the id has no recorded death.
    /// </summary>
    public const int IgnoreDeathData = -2;
    public const int NeverDies = -1;

    // Key == objId, Value = death frame no
    Dictionary<int, int> data = new Dictionary<int, int>();

    public DEDeathFrameData()
    {

    }

    public void RecordObjectDeath(DEObject o, int frameNumber)
    {
        if (o == null)
        {
            DEDebug.LogError("RecordObjectDeath - o == null");
            return;
        }

        // Objects flagged ignoredByDeathRecorder never get an entry, so lookups for them return
        // NeverDies.
        if (o.ignoredByDeathRecorder)
        {
            return;
        }

        RecordObjectDeath(o.id, frameNumber);
    }

    public void RecordObjectDeath(int objectId, int frameNumber)
    {
        // The first recorded frame wins; a later death report for the same id is dropped rather
        // than overwriting it.
        if (data.ContainsKey(objectId))
        {
            return;
        }

        data.Add(objectId, frameNumber);
    }

    public List<DeathData> AsList()
    {
        List<DeathData> list = new List<DeathData>();
        foreach (var item in data)
        {
            list.Add(new DeathData(item.Key, item.Value));
        }

        return list;
    }

    public override string ToString() 
    {
        var list = AsList();
        var strBuilder = new System.Text.StringBuilder();
        // Each row is the id and the frame separated by a tab; for example, id 7 dying at frame
        // 120 gives "7\t120\n".
        for (int i = 0; i < list.Count; ++i)
        {
            strBuilder.Append(list[i].objectId + "\t" + list[i].frameNumber);
            strBuilder.Append("\n");
        }

        return strBuilder.ToString();
    }

    public byte[] ToBytes()
    {
        return DESerializer.ToBytes(AsList());
    }

    public static DEDeathFrameData FromBytes(byte[] bytes)
    {
        if (bytes == null)
        { 
            DEDebug.LogError("DEDeathFrameData.FromData - bytes == null");
            return null;
        }

        // The deserializer's result may be null, and individual entries may be null; the loop
        // skips both and yields an empty record.
        List<DeathData> deaths = DEDeserializer.FromBytes<List<DeathData>>(bytes);
        DEDeathFrameData df = new DEDeathFrameData();

        for (int i = 0; deaths != null && i < deaths.Count; ++i)
        {
            DeathData d = deaths[i];
            if (d != null)
            {
                df.RecordObjectDeath(d.objectId, d.frameNumber);
            }
        }
        return df;
    }
    
    public int GetDeathFrameForObject(int objectId)
    {
        if (data == null)
        {
            return IgnoreDeathData;
        }

        if (data.ContainsKey(objectId))
        {
            return data[objectId];
        }

        return NeverDies;
    }
}
