using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using UnityEngine;


/// <summary>
/// Base class for all objects in the game.
/// If you would like to create a new type of object for the game,
/// extend this class in C# and register with DEObjectFactory via
/// Register<T>(objectClass).
/// </summary>
public abstract class DEObjectBase
{
    public DEGameState world = null;
    public bool _markedAsRemoved;

    public abstract bool isSavedWithGameState
    {
        get;
    }

    public abstract string spreadsheetName
    {
        get;
    }

    protected DEObjectBase()
    {
    }

    public virtual void RemoveFromWorld()
    {
        Shutdown();
        if (world != null)
        {
            world.Remove(this);
        }
    }

    public virtual void Shutdown()
    {
    }

    public virtual void Update()
    {
    }

    static Dictionary<string, string> spreadsheetNames = new Dictionary<string, string>();
    public static string GetSpreadsheetNameForObjectTypeId(string objectTypeId)
    {
        if(spreadsheetNames.ContainsKey(objectTypeId))
        {
            return spreadsheetNames[objectTypeId];
        }
        else
        {
            DEObjectBase objectBase = DEObjectFactory.Create(objectTypeId);
            if(objectBase != null)
            {
                spreadsheetNames.Add(objectTypeId, objectBase.spreadsheetName);
            }
            return objectBase != null ? objectBase.spreadsheetName : null;
        }
    }
}
