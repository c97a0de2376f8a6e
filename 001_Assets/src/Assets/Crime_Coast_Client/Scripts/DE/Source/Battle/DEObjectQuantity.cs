using System.Collections.Generic;

/// <summary>
/// How many objects of one kind (type and level) are available, e.g. units to deploy in a battle or
/// buildings left to place in the city planner. max is the most there have been, current how many are left.
/// Lists of them are keyed by objectTypeId + "_level_" + level.
/// </summary>
public class DEObjectQuantity
{
	private readonly List<DEObjectDescriptor> descriptors = new List<DEObjectDescriptor>();
	private int _max;

	public int current
	{
		get { return descriptors.Count; }
	}

	public int max
	{
		get { return _max; }
	}

	public void Add(DEObjectDescriptor descriptor)
	{
		if (descriptor == null)
		{
			return;
		}
		descriptors.Add(descriptor);
		if (descriptors.Count > _max)
		{
			_max = descriptors.Count;
		}
	}

	/// <summary>
	/// The next available object, left in place; null if none is left.
	/// </summary>
	public DEObjectDescriptor Peek()
	{
		return descriptors.Count > 0 ? descriptors[descriptors.Count - 1] : null;
	}

	/// <summary>
	/// Takes the next available object; null if none is left.
	/// </summary>
	public DEObjectDescriptor GetAndRemoveNext()
	{
		DEObjectDescriptor next = Peek();
		if (next != null)
		{
			descriptors.RemoveAt(descriptors.Count - 1);
		}
		return next;
	}

	public static string MakeKey(string objectTypeId, int level)
	{
		return objectTypeId + "_level_" + level;
	}

	private static void AddTo(Dictionary<string, DEObjectQuantity> list, DEObjectDescriptor descriptor)
	{
		string key = MakeKey(descriptor.objectTypeId, descriptor.level);
		DEObjectQuantity quantity;
		if (!list.TryGetValue(key, out quantity))
		{
			quantity = new DEObjectQuantity();
			list.Add(key, quantity);
		}
		quantity.Add(descriptor);
	}

	/// <summary>
	/// The units housed in the town's storages that may be deployed, by kind (the forces deployer of the
	/// club too if asked). Heroes, and vehicles and missiles, can be left out.
	/// </summary>
	public static Dictionary<string, DEObjectQuantity> MakeAvailableUnitsList(DEGameState world, bool includeForcesDeployer = true, bool excludeHeroes = false, bool excludeVehiclesAndMissiles = false)
	{
		var result = new Dictionary<string, DEObjectQuantity>();
		if (world == null)
		{
			return result;
		}
		var excludedKinds = new HashSet<string>();
		foreach (HousedUnit unit in world.ListAvailableUnits(includeForcesDeployer))
		{
			string key = MakeKey(unit.objectTypeId, unit.level);
			if (excludedKinds.Contains(key))
			{
				continue;
			}
			if (!result.ContainsKey(key) && (excludeHeroes || excludeVehiclesAndMissiles) && unit.objectTypeId != "forcesdeployer")
			{
				DEObject_Unit sample = unit.InstantiateAsUnit();
				DEObject_Unit_Character character = sample as DEObject_Unit_Character;
				if (sample == null ||
					(excludeHeroes && character != null && character.isHero) ||
					(excludeVehiclesAndMissiles && (sample is DEObject_Vehicle || sample is DEObject_Unit_Missile)))
				{
					excludedKinds.Add(key);
					continue;
				}
			}
			AddTo(result, unit);
		}
		return result;
	}

	/// <summary>
	/// The structures of the city that are not yet placed in the layout (the layout keeps the city's object ids),
	/// by kind. Removables are not part of a layout.
	/// </summary>
	public static Dictionary<string, DEObjectQuantity> MakeAvailableBuildingsList(DEGameState city, DEGameState layout)
	{
		var result = new Dictionary<string, DEObjectQuantity>();
		if (city == null)
		{
			return result;
		}
		for (int i = 0; i < city.ObjectCount(); i++)
		{
			DEObject_Structure structure = city.GetObjectByIndex(i) as DEObject_Structure;
			if (structure == null || structure is DEObject_Removable)
			{
				continue;
			}
			if (layout != null && layout.RetrieveObject(structure.id) != null)
			{
				continue;
			}
			AddTo(result, DEObjectDescriptor.FromObject(structure));
		}
		return result;
	}
}
