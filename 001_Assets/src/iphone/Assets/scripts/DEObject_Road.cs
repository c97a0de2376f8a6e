/*
 * Road tiles that join into networks across the navigation grid. A network is found by flood fill
 * from one road through its four-way neighbours, using a per-road visited flag that is reset on
 * every road in the world before each search. Size is the node count, and power is the sum of
 * levels, or just 0 or 1 depending on whether any node touches a mansion tile. Moving or upgrading
 * a road invalidates the world's road connection caches, and each Update keeps the navigation grid
 * current.
 */
using Priralin;
using System.Collections.Generic;
using UnityEngine;

///////////////////////////////////////////////////////////////////////////////
// a connection object
public class DEObject_Road : DEObject_Structure
{
	///////////////////////////////////////////////////////////////////////////////
	// constants
 	public const int minimumNetworkSize = 0;

	///////////////////////////////////////////////////////////////////////////////
	private static Vector2 _vLeft	= new Vector2(-1.0f, 0.0f);
	public static Vector2 vLeft
	{
		get { return _vLeft; }
	}
	private static Vector2 _vRight	= new Vector2(+1.0f, 0.0f);
	public static Vector2 vRight
	{
		get { return _vRight; }
	}

	/// <summary>
	/// Up is negative y, so grid y grows downward.
	/// </summary>
	private static Vector2 _vUp		= new Vector2(0.0f, -1.0f);
	public static Vector2 vUp
	{
		get { return _vUp; }
	}

	private static Vector2 _vDown	= new Vector2(0.0f, +1.0f);
	public static Vector2 vDown
	{
		get { return _vDown; }
	}

	///////////////////////////////////////////////////////////////////////////////
	private bool addedToNetworkList = false;

	public int ownerId = -1;

	///////////////////////////////////////////////////////////////////////////////
	public DEObject_Road()
	{
		shape = new FShape_Rect(gridArea);
	}

	public override Vector2 gridArea
	{
		get { return new Vector2(1,1); }
	}

	public override string objectTypeId
	{
		get { return "connection"; }
	}

	public override string spreadsheetName
	{
		get { return "Structure_Road"; }
	}

	public override bool isNavigable
	{
		get { return true;}
	}
		
	public override bool isTargetableByGroundUnits
	{
		get { return false; }
	}

	public override bool ignoredByDeathRecorder
	{
		get { return true; }
	}

	public override bool allowBuildMultiple
	{
		get { return true; }
	}

	///////////////////////////////////////////////////////////////////////////////
	public int ComputeNetworkSize()
	{
		// Recomputed by a full flood fill on every call, including each time the info grid's
		// delegate is read.
		List<DEObject_Road> networkNodes = FindNetworkNodes_EntryPoint(new List<DEObject_Road>());
		return networkNodes.Count;
	}

	///////////////////////////////////////////////////////////////////////////////
	public int ComputeNetworkPower()
	{
		int power = 0;
		// find adjacent connections
		List<DEObject_Road> networkNodes = FindNetworkNodes_EntryPoint(new List<DEObject_Road>());
		for (int i = 0; i < networkNodes.Count; i++)
		{
			DEObject_Road node = networkNodes[i];
			power += node.level;
		}
		return power;
	}

	///////////////////////////////////////////////////////////////////////////////
	public void ComputeNetworkPowerAndSize(out int power, out int size)
	{
		bool hasHighCommand = false;
		power = 0;

		// find adjacent connections
		List<DEObject_Road> networkNodes = FindNetworkNodes_EntryPoint(new List<DEObject_Road>());
		// The full node list is built before this loop, so breaking early only stops the mansion
		// search and does not shorten size.
		for (int i = 0; i < networkNodes.Count; i++)
		{
			DEObject_Road node = networkNodes[i];
			power += node.level;
			if (HasHighCommand(node.position2D + vLeft) 
				|| HasHighCommand(node.position2D + vUp)
				|| HasHighCommand(node.position2D + vRight)
				|| HasHighCommand(node.position2D + vDown))
			{
				hasHighCommand = true;
				break;
			}
		}

		size = networkNodes.Count;

		// the network is not connected to a high command... no power for the network!
		if (!hasHighCommand)
			power = 0;
		else
			power = 1;	// its not about the amount..
	}

	///////////////////////////////////////////////////////////////////////////////
	private bool HasHighCommand(Vector2 position)
	{
		int tileIndex = Map.PositionToTileIndex(position);
		// Indices outside 0 to 2499 count as no mansion.
		if (tileIndex >= 0 && tileIndex < 2500)
		{
			return world.navigationGrid[tileIndex] is DEObject_Mansion;
		}
		return false;
	}

	///////////////////////////////////////////////////////////////////////////////
	private List<DEObject_Road> FindNetworkNodes_EntryPoint(List<DEObject_Road> networkNodes)
	{
		// Clearing every road's flag first is needed because flags left over from an earlier
		// search would end the new fill at once.
		for (int i = 0; i < world.ObjectCount(); i++)
		{
			DEObject_Road road = world.GetObjectByIndex(i) as DEObject_Road;
			if (road != null)
				road.addedToNetworkList = false;
		}

		return _FindNetworkNodes(networkNodes);
	}

	///////////////////////////////////////////////////////////////////////////////
	private List<DEObject_Road> _FindNetworkNodes(List<DEObject_Road> networkNodes)
	{
		// Already visited: stop here, which also keeps cycles in the road grid from recursing
		// forever.
		if (addedToNetworkList)
			return networkNodes;

		networkNodes.Add(this);
		addedToNetworkList = true;

		FindNetworkNodesAtPosition(networkNodes, position2D + vRight);
		FindNetworkNodesAtPosition(networkNodes, position2D + vLeft);
		FindNetworkNodesAtPosition(networkNodes, position2D + vUp);
		FindNetworkNodesAtPosition(networkNodes, position2D + vDown);

		return networkNodes;
	}

	///////////////////////////////////////////////////////////////////////////////
	private void FindNetworkNodesAtPosition(List<DEObject_Road> networkNodes, Vector2 position)
	{
		int tileIndex = Map.PositionToTileIndex(position);
		// Grid cells outside the array, or cells that hold no road, end this branch of the fill.
		if (tileIndex > 0 && tileIndex < world.navigationGrid.Length)
		{
			DEObject_Road road = world.navigationGrid[tileIndex] as DEObject_Road;
			if (road != null)
				road._FindNetworkNodes(networkNodes);
		}
	}

	///////////////////////////////////////////////////////////////////////////////
	public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade, int upgradeItemIndex)
	{
		addContentLine(UIText.Get("network_size"), delegate() 
		               {
							return ComputeNetworkSize().ToString();
		               });

		int power = ComputeNetworkPower();
		// An upgrade preview of the road itself shows the power rising by one; otherwise the
		// current level sum is shown.
		if (forUpgrade && upgradeItemIndex < 0)
		{
			addContentLine(UIText.Get("network_power"), UpgradeDeltaDelegate(power, power + 1));
		}
		else
		{
			addContentLine(UIText.Get("network_power"), delegate() 
			{
				return "#FFFF00FF" + power.ToString();
			});
		}
	}

	///////////////////////////////////////////////////////////////////////////////
	public override bool ProcessMessage(DEObjectData message)
	{
		// update navigation grid
		if (message.GetString("id") == "moveStructure")
		{
			// The road caches are invalidated only when the base class accepted the move.
			if (base.ProcessMessage(message))
			{
				world.InvalidateRoadConnectionCaches();
				return true;
			}
			return false;
		}

		return base.ProcessMessage(message);
	}

	///////////////////////////////////////////////////////////////////////////////
	protected override void FinishUpgrade()
	{
		base.FinishUpgrade();
		world.InvalidateRoadConnectionCaches();
	}

	///////////////////////////////////////////////////////////////////////////////
	public override DEObjectData Save()
	{
		DEObjectData data = base.Save();
		data.SetInt("ownerId", ownerId);
		return data;
	}

	///////////////////////////////////////////////////////////////////////////////
	public override bool Restore(DEObjectData data)
	{
		if (!base.Restore(data))
			return false;

		ownerId = data.GetInt("ownerId", -1);
		return true;
	}

	///////////////////////////////////////////////////////////////////////////////
	public override void Update()
	{
		CreateRenderObject();

		// Roads skip the upgrade animation and finish any upgrade on the next update.
		if (upgrading)
			FinishUpgrade();		// no upgrade animation

		// A removed road stops before the navigation grid update, so it is not written back into
		// the grid.
		if (_markedAsRemoved)
			return;

		UpdateNavigationGrid(true);

		UpdateRoadConnection();
		
		if(recoveringHitpoints)
		 	Update_RecoverHitpoints();
	}

	///////////////////////////////////////////////////////////////////////////////
	// Computes the defense power for this structure based on all relevant information
	// within this structure.
	// Note the fact that the structure have to be fully constructured and undamaged to provide defense
	// power is handled in the caller.
	public override int ComputeDefensePower()
	{
		// roads are not defenders
		return 0;
	}
}
