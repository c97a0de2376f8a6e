/*
 * Abstract vehicle unit that carries other units as housed records. On its first Update, it fills
 * its cargo from consecutive spreadsheet rows carried_units_0, carried_units_1 and so on. Enter
 * turns a unit into a housed record and removes it from the world. DeployUnit takes the most
 * recently stored record, rebuilds a unit with the vehicle's faction and adds it back to the
 * world. The vehicle can also run over characters within 1 unit and check whether it stands on a
 * road tile.
 */
using System.Collections.Generic;
using UnityEngine;
using Priralin;

/*
	Vehicle units that can move around the city and can carry units.
*/

/// <summary>
/// Base class for vehicles that house units that can be deployed.
/// </summary>
public abstract class DEObject_Vehicle : DEObject_Unit
{
	// ---------------------------------------------------------------------
	#region Instance state

	private bool initialised;
	/// <summary>
	/// Use carriedUnits rather than this field, because the property creates the list on first
	/// access.
	/// </summary>
	protected List<HousedUnit> _carriedUnits;

	#endregion

	// ---------------------------------------------------------------------
	#region Life cycle

	public DEObject_Vehicle()
	{
		// Base class overrides
		this._takeHitParticleEffectType = "Effects/TakeHit_Vehicle";
		this._takeHitSoundEffectType = "vehicle_take_hit";
	}

	#endregion

	// ---------------------------------------------------------------------
	#region Working methods

	public virtual string startSoundEffect { get { return "game_vehicle_start"; } }

	public virtual List<HousedUnit> carriedUnits
	{
		get
		{
			if (_carriedUnits == null)
			{
				_carriedUnits = new List<HousedUnit>();
			}
			return _carriedUnits;
		}
	}

	/// <summary>
	/// Replaces the list, which discards any units already carried.
	/// </summary>
	public void InitEmptyContainer()
	{
		_carriedUnits = new List<HousedUnit>();
	}

	// Look for a unit close by. Those units will be loaded into the Vehicle.
	public DEObject_Unit FindUnitToWaitFor()
	{
		// Returns the closest unit that is not a vehicle and not this one, has the same faction,
		// and is within a squared distance of 10.2 (about 3.19 units). Returns null if there is
		// none.
		DEObject_Unit loadUnit = world.FindClosestNonConnectionObjectMatchingCriteria(position2D,
			(DEObject_Unit unit) =>
			{
				if (unit == this || unit == null) return false;

				// Skip vehicles
				if (unit is DEObject_Vehicle) return false;

				if (unit.friendly != friendly)
				{
					return false;
				}

				return ((unit.position2D - position2D).sqrMagnitude < 10.2f);
			});

		return loadUnit;
	}

	// Enter the vehicle.
	public void Enter(DEObject_Unit unit)
	{
		if (unit != null)
		{
			// If no housed record can be made, the unit stays in the world and is not carried.
			var ui = HousedUnit.FromUnit(unit);

			if (ui != null)
			{
				carriedUnits.Add(ui);
				unit.RemoveFromWorld();
			}
		}
		else
		{
			DEDebug.LogError("Vehicle.Enter - unit is null");
		}
	}

	// Deploys a unit, starting from the vehicle center.
	public DEObject_Unit DeployUnit(bool useRandomOffset)
	{
		Vector3 pos = this.position3D;
		if (useRandomOffset)
		{
			Vector3 rndOffset = new Vector3(
				-0.45f + world.random.next,
				-0.45f + world.random.next,
				0.0f
			);

			// With a random offset, deployment starts from the centre of the vehicle's tile plus
			// the offset, not from the vehicle's own position.
			pos = (Vector3)Map.TileIndexToCentre(Map.PositionToTileIndex(position2D)) + rndOffset;
		}

		if (carriedUnits != null && carriedUnits.Count > 0)
		{
			// Takes from the end of the list, so the last unit to enter is the first to leave.
			var ui = carriedUnits[carriedUnits.Count - 1];
			carriedUnits.RemoveAt(carriedUnits.Count - 1);

			var unit = ui.InstantiateAsUnit();
			unit.friendly = friendly;
			world.AddObject(unit);
			// Positions the unit after adding it to the world. An empty vehicle returns null.
			unit.SetPosition(pos);

			return unit;
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// By default a vehicle targets the first mansion in the world.
	/// </summary>
	public virtual DEObject FindTarget() { return world.RetrieveFirst<DEObject_Mansion>(); }

	public bool IsOnRoad()
	{
		int index = Map.PositionToTileIndex(position2D);
		// Returns false when there is no world or the tile index is outside the navigation grid.
		if (world != null && index >= 0 && index < world.navigationGrid.Length)
		{
			return (world.navigationGrid[index] as DEObject_Road) != null;
		}
		return false;
	}

	// Loads the carried units listed in the spreadsheet rows "carried_units_N" (type,level,count).
	private void Init()
	{
		// Reads rows of the form "type,level,count". For example, "soldier,3,2" enters two level-3
		// soldiers. Reading stops at the first missing index, so a gap in the numbering hides any
		// later rows.
		int startCountIndex = 0;

		while (spreadsheet.HasRow(this, "carried_units_" + startCountIndex))
		{
			string[] parts = spreadsheet.GetString("carried_units_" + startCountIndex, string.Empty).Split(new char[] { ',' });

			int level, count;
			if (parts.Length < 3 || !int.TryParse(parts[1], out level) || !int.TryParse(parts[2], out count))
			{
				DEDebug.LogError("Error on carried_units_" + startCountIndex + " entry of " + objectTypeId);
				// A malformed row is logged and skipped. The index still advances so the loop
				// moves on.
				startCountIndex += 1;
				continue;
			}

			string type = parts[0];

			for (int index = 0; index < count; index++)
			{
				var unit = DEObjectFactory.Create(type) as DEObject_Unit;

				if (unit == null)
				{
					// No valid type
					DEDebug.LogError("cannot create unit type '" + type + "' (parent vehicle is " + objectTypeId + ")");
					// An unknown type stops only this row's count loop. Later rows are still read.
					break;
				}

				unit.level = level;
				Enter(unit);
			}

			startCountIndex += 1;
		}
	}

	// Full Update.
	public override void Update()
	{
		// Loads the cargo once, before the first base update runs.
		if (!initialised)
		{
			Init();
			initialised = true;
		}
		base.Update();
	}

	public void Update_RunOverPedestrians(bool friendlyUnitsToo)
	{
		for (int index = 0; index < world.UnitCount(); index++)
		{
			var character = world.GetUnitByIndex(index) as DEObject_Unit_Character;
			if (character == null || (character.hitPoints <= 0.0f)) continue;

			if (friendlyUnitsToo || character.friendly != this.friendly)
			{
				// Diff
				var diff = character.position2D - position2D;
				// Only characters within 1 unit, measured as squared distance under 1, are run
				// over.
				if (diff.sqrMagnitude < 1.0f)
				{
					// Prevent - Sylvester in special ability doesn't get hit in case the vehicle hits the Mansion first
					if (character.isHero)
					{
						// A hero in the volley state is spared.
						if (character.stateMachine.currentStateId == UnitState_Sylvester_Volley.kStateID)
						{
							continue;
						}
					}

					// Dead or almost
					float pts = character.CalcMaxHitPoints();
					// Deals damage equal to the character's full maximum hit points. The -1 is
					// passed as the spreadsheet points, and the hit counts as area damage.
					character.TakeHit(pts, -1f, diff, this, false, true);

					// Sound
					AudioManager.Play("pedestrian_ranoverbyvehicle", character);

					// FX
					RenderObjectManager.CreatePrefabEffect("Effects/PedestrianRanOverByVehicle", character.position3D + new Vector3(0.0f, 0.0f, 1.0f), 0.5f, true);
				}
			}
		}
	}
	#endregion
}
