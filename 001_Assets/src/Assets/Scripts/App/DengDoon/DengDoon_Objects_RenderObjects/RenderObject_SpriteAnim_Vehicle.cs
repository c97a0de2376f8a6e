/*
 * Bobs a vehicle's sprite while it moves, with a slow gentle wave on roads and a fast sharp bounce
 * off road. Off road it also plays a looping sound and a dust prefab that follows the vehicle.
 * Movement is detected by comparing the position with the one stored at the end of the previous
 * Update. Standing still, returning to a road or shutting down stops the effect and sound.
 */
using Priralin;
using UnityEngine;

public class RenderObject_SpriteAnim_Vehicle : RenderObject_SpriteAnim_Unit
{
	DEObject_Vehicle vehicle;
	Vector2 lastPosition;
	UIControl_Prefab off_road_effect;
	/// <summary>
	/// A random start phase keeps vehicles created together from bobbing in step.
	/// </summary>
	private float timer = 100.0f * UnityEngine.Random.value;

	/// <summary>
	/// -1 means this vehicle has no off-road sound playing; otherwise this holds the tag returned
	/// by AudioManager.Play so it can be stopped.
	/// </summary>
	int offRoadVehicleAudioTag = -1;
	bool playOffRoadSoundEffects = true;

	//=============================================================================
	public RenderObject_SpriteAnim_Vehicle(DEObject_Vehicle vehicle) : base(vehicle)
	{
		this.vehicle = vehicle;
		lastPosition = vehicle.position2D;

		if (vehicle.world != null && ! vehicle.world.battleMode)
		{
			int num_vehicles_with_render_object = 0;
			for (int i = 0; i < vehicle.world.UnitCount(); i++)
			{
				DEObject_Vehicle vehicle_i = vehicle.world.GetUnitByIndex(i) as DEObject_Vehicle;

				if (vehicle_i != null && vehicle_i.renderObject != null)
				{
					num_vehicles_with_render_object++;

					// As soon as a fourth vehicle with a render object is counted, this vehicle
					// never plays off-road sound or dust effects.
					if (num_vehicles_with_render_object > 3)
					{
						playOffRoadSoundEffects = false;
						break;
					}
				}
			}
		}
	}

	//=============================================================================
	public override void Update()
	{
		base.Update();

		if (lastPosition != vehicle.position2D)
		{
			timer += Time.deltaTime;
			if (vehicle.IsOnRoad())
			{
				// A live tag means the vehicle has just come back onto the road, so the exit sound
				// plays once before StopOffRoadEffects clears the tag.
				if (offRoadVehicleAudioTag != -1)
				{
					string offRoadExitSound = deObject.spreadsheet.GetString("moveOffroadExitSoundId");
					AudioManager.Play(offRoadExitSound, deObject);
				}

				// Offset runs from 0 to 8: (1 + sin) ranges over 0 to 2, times 4.
				additionalOffset = new Vector2(0.0f, (1.0f + Mathf.Sin(timer * 5.0f)) * 4.0f);
				StopOffRoadEffects();
			}
			else
			{
				// The absolute sine gives bounces between 0 and 7.5 at eight times the road
				// frequency.
				additionalOffset = new Vector2(0.0f, Mathf.Abs(Mathf.Sin(timer * 40.0f) * 7.5f));

				if (playOffRoadSoundEffects)
				{
					StartAndUpdateOffRoadEffects();
				}
			}
		}
		else
		{
			additionalOffset = Vector2.zero;
			StopOffRoadEffects();
		}

		lastPosition = vehicle.position2D;
	}

	//=============================================================================
	public override void Shutdown()
	{
		base.Shutdown();
		StopOffRoadEffects();
	}

	//=============================================================================
	private void StartAndUpdateOffRoadEffects()
	{
		string offRoadSound = deObject.spreadsheet.GetString("moveOffroadSoundId");
		AudioChannel foundChannel = AudioManager.FindFirstChannelPlaying(offRoadSound);
		// If any channel already plays the off-road sound, this vehicle does not start another
		// copy.
		if (foundChannel == null && offRoadVehicleAudioTag == -1)
		{
			offRoadVehicleAudioTag = AudioManager.Play(offRoadSound, vehicle);
		}

		if (off_road_effect == null)
		{
			off_road_effect = RenderObjectManager.CreatePrefabEffect("Effects/VehicleMoveOffroad", vehicle.position2D, -1.0f, true);
		}

		if (off_road_effect != null)
		{
			off_road_effect.position = Map.MapToUI(vehicle.position2D);
			off_road_effect.MakeInfoUnique().zOffset = ComputeZOffset(vehicle.position2D);
		}
	}

	//=============================================================================
	private void StopOffRoadEffects()
	{
		if (off_road_effect != null)
		{
			off_road_effect.RemoveFromTree();
			off_road_effect = null;
		}

		if (offRoadVehicleAudioTag != -1)
		{
			AudioManager.Stop(offRoadVehicleAudioTag);
			offRoadVehicleAudioTag = -1;
		}
	}
}
