/*
 * Keeps a static table from object type id strings to constructors, filled once by the static
 * constructor, and builds objects from it by id. Entries are keyed by the id's string hash code,
 * and sortOrder records each id in registration order so GetSortOrder can return its position.
 * Several ids share one class, such as the dark and good building pairs and the older ids
 * registered last. CreateProjectile builds on Create to make a projectile, copy damage from its
 * owner, place it at the owner's position plus a launch offset and add it to the owner's world.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Priralin;

/// <summary>
/// Registry of all available Objects (DEObject, DEAdvisor, etc.) for Dark and Evil.
/// In the registry, an Object has an Object_Id and an Object_Class.
///
/// </summary>
public static class DEObjectFactory
{
    public delegate DEObjectBase ObjectCreator();

    /// <summary>
    /// Keyed by objectTypeId.GetHashCode(), not by the string itself, so Register and Create must
    /// hash the same way.
    /// </summary>
    public static Dictionary<int, ObjectCreator> creators = new Dictionary<int, ObjectCreator>();
    /// <summary>
    /// Ids in registration order; an id's index here is what GetSortOrder returns.
    /// </summary>
    public static List<String> sortOrder = new List<String>();

    /// <summary>
    /// Starting launch offset, 0.25 up in z; for a unit owner the animation may overwrite it.
    /// </summary>
    private static readonly Vector3 defaultProjectileOffset = new Vector3(0.0f, 0.0f, 0.25f);

    /// <summary>
    /// The order of these calls fixes each id's sort order. The projectile, beacon and cluster
    /// bomber ids pass false for registerSpreadsheet.
    /// </summary>
    static DEObjectFactory()
    {
        Register<DEObject_Unit_DerHammer>("derHammer");
        Register<DEObject_Unit_Thief>("thief");
        Register<DEObject_Unit_Soldier>("soldier");
        Register<DEObject_Unit_Sniper>("sniper");
        Register<DEObject_Unit_Grenadier>("grenadier");
        Register<DEObject_Unit_Medic>("medic");
        Register<DEObject_Unit_DemExp>("demexp");
        Register<DEObject_Unit_Wrecker>("wrecker");
        Register<DEObject_Unit_NPC_Builder>("builder");

        Register<DEObject_Road>("connection");
        Register<DEObject_Wall>("wall");
        Register<DEObject_LawOffice>("lawOffice");

        Register<DEObject_House>("barracks");
        Register<DEObject_House>("house");

        Register<DEObject_GuardTower>("guardtower");
        Register<DEObject_MachineGun>("machinegun");
        Register<DEObject_Mortar>("mortar");
        Register<DEObject_Hutch>("hutch");
        Register<DEObject_Bunker>("bunker");
        Register<DEObject_TopPlayerStatue>("topPlayerStatue");
        Register<DEObject_LeaderboardStatue>("leaderboardStatue");
        Register<DEObject_WilderStatue>("wilderStatue");
        Register<DEObject_CelestialStatue>("celestialStatue");
        Register<DEObject_Prison>("prison");
        Register<DEObject_Removable>("removable");

        Register<DEObject_Trap_Jaws>("trap_jaws");
        Register<DEObject_Trap_Mine>("trap_mine");
        Register<DEObject_Trap_Mine_Antivehicle>("trap_mineantivehicle");
        Register<DEObject_Trap_AntiAir>("trap_antiair");
        Register<DEObject_ElectricTower>("trap_electrictower");

        Register<DEObject_Projectile_Shot>("projectile_shot", false);
        Register<DEObject_Projectile_Grenade>("projectile_grenade", false);
        Register<DEObject_Projectile_Mortar>("projectile_mortar", false);
        Register<DEObject_Projectile_ClusterBomb>("projectile_clusterbomb", false);
        Register<DEObject_Projectile_CannonShot>("projectile_cannonshot", false);

        Register<DEObject_Cannon>("cannon");
        Register<DEObject_MissileSilo>("missile_silo");
        Register<DEObject_Unit_Missile>("missile");

        Register<DEObject_Vehicle_CopCar>("copcar");
        Register<DEObject_Vehicle_CarBomb>("carbomb");
        Register<DEObject_Vehicle_BBVan>("bbvan");
        Register<DEObject_Vehicle_LowRider>("lowrider");

        Register<DEObject_RoadBlock>("road_block");
        Register<DEObject_Scrapyard>("scrapyard");
        Register<DEObject_Garage>("garage");

        Register<DEObject_Projectile_MachineGunShot>("projectile_machinegunshot", false);

        Register<DEObject_Unit_ClusterBombBeacon>("cluster_bomb_beacon", false);
        Register<DEObject_Unit_Air_Airplane_Propeller_ClusterBomber>("clusterbomber", false);
        Register<DEObject_Unit_Air_Airplane_Propeller_Toucan>("toucan");
        Register<DEObject_Unit_Air_Airplane_Propeller_Chopper>("chopper");
        Register<DEObject_Unit_Air_Airplane_AAMissile>("aamissile");

		// Dark buildings
        Register<DEObject_Lab>("extractorLifeForce");
        Register<DEObject_Warehouse>("storageLifeForce");
        Register<DEObject_Vehicle_Van>("forcesdeployer");
        Register<DEObject_Club>("embassy");
        Register<DEObject_Shop>("extractorSilver");
        Register<DEObject_Bank>("storageSilver");
        Register<DEObject_Mansion>("highCommand");
		// Good buildings
        Register<DEObject_Lab>("lab");
        Register<DEObject_Warehouse>("warehouse");
        Register<DEObject_Vehicle_Van>("van");
        Register<DEObject_Club>("club");
        Register<DEObject_Shop>("shop");
        Register<DEObject_Bank>("bank");
        Register<DEObject_Mansion>("mansion");

		// Auras
        Register<DEObject_Aura_Power>("aura_power");
        Register<DEObject_Aura_Health>("aura_health");
        Register<DEObject_Aura_Poison>("aura_poison");
        Register<DEObject_Aura_Destruction>("aura_destruction");

		// Elite units
        Register<DEObject_Unit_Biker>("biker");
        Register<DEObject_Unit_Celeste>("celeste");
        Register<DEObject_Unit_Jessie>("jessie");
        Register<DEObject_Unit_Sylvester>("sylvester");

		// Backwards compatibility
        Register<DEObject_Shop>("extractorMetalOre");
        Register<DEObject_Bank>("storageMetalOre");
        Register<DEObject_Prison>("workshop");
        Register<DEObject_LawOffice>("trainingCamp");
    }

    /// <summary>
    /// Linear search; an unregistered id also returns 0, the same as the first registered id,
    /// "derHammer".
    /// </summary>
    public static int GetSortOrder(String objectTypeId)
    {
        for (int c = 0; c < DEObjectFactory.sortOrder.Count; ++c)
        {
            if (DEObjectFactory.sortOrder[c] == objectTypeId)
            {
                return c;
            }
        }
        return 0;
	}

    /// <summary>
    /// Registers a subclass of DEObject against a type Id in the factory
    /// </summary>
    public static bool Register<T>(String objectTypeId) where T : DEObjectBase, new()
    {
        return Register<T>(objectTypeId, true);
    }

    /// <summary>
    /// Null ids, ids shorter than 2 characters and ids whose hash is already registered are
    /// rejected with a log and false. The stored delegate builds a new T on every call.
    /// </summary>
    public static bool Register<T>(String objectTypeId, bool registerSpreadsheet) where T : DEObjectBase, new()
    {
        if (objectTypeId == null || objectTypeId.Length < 2)
        {
            DEDebug.LogError("Invalid objectTypeId");
            return false;
        }
        int hash = objectTypeId.GetHashCode();
        if (creators.ContainsKey(hash))
        {
            DEDebug.LogError("Creator already registered!");
            return false;
        }
        creators.Add(hash, delegate
                                  {
                                      T t = new T();
                                      return t;
                                  });

        // A duplicate in sortOrder is only logged; registration still returns true.
        if (sortOrder.Contains(objectTypeId) == false)
        {
            sortOrder.Add(objectTypeId);
        }
        else
        {
            DEDebug.LogError("sortOrder.Contains(\"" + objectTypeId + "\")");
        }

        return true;
    }

    /// <summary>
    /// Maps to object TypeId to an object
    /// </summary>
    public static T Create<T>( String objectTypeId) where T : DEObject
    {
        T obj = null;

        if (objectTypeId == null)
        {
            DEDebug.LogError("T Create<T> objectTypeId is null!");
            return null;
        }

        int hash = objectTypeId.GetHashCode();
        if (creators.ContainsKey(hash))
        {
            obj = creators[hash]() as T;
        }
        if (obj == null)
        {
            DEDebug.LogError("Error creating with objectTypeId='" + objectTypeId + "' as " + typeof(T).Name);
        }

        return obj;
    }

    public static DEObject Create(String objectTypeId)
    {
        return Create<DEObject>(objectTypeId);
    }

    /// <summary>
    /// Damage comes from the unit's per-target calculation when the owner is a unit, otherwise from
    /// the owner's spreadsheet. The owner must already be in a world, since the projectile is added
    /// through owner.world.
    /// </summary>
    public static DEObject_Projectile CreateProjectile(String objectTypeId, DEObject owner, DEObject target, bool isFromAttackingFaction)
    {
        DEObject_Projectile obj = Create<DEObject_Projectile>(objectTypeId);
        if (obj == null)
        {
            DEDebug.LogError("Unable to create projectile: " + objectTypeId);
            return null;
        }

        obj.owner = owner;
        obj.target = target;
        obj.damageCaused = owner is DEObject_Unit ? (owner as DEObject_Unit).CalcDamagePerAttack(target) : owner.spreadsheet.damagePerAttack;

        Vector3 projectileCreationOffset = defaultProjectileOffset;

        // The "out" point of the unit's current animation frame can replace the default offset
        // through the ref argument.
        if (owner is DEObject_Unit)
        {
            (owner as DEObject_Unit).animPlayer.Get3DPointFromCurrentFrame("out", ref projectileCreationOffset);
        }

        // An owner at (3, 4, 0) with the default offset puts the projectile at (3, 4, 0.25).
        Vector3 worldPosToProjectTo = owner.position3D + projectileCreationOffset;
        obj.SetPosition(worldPosToProjectTo);

        obj.isFromAttackingFaction = isFromAttackingFaction;

        owner.world.AddObject(obj);

        return obj;
    }
}
