/*
 * Adds machine-gun visuals to the low rider, a muzzle flash sprite and a smoke particle effect,
 * both driven by the vehicle's firedMachineGun flag after the base vehicle animation. The flash is
 * built once, then moved and rotated to the last shot origin on firing frames, and hidden after
 * two updates without a shot. The smoke is created once under the '/3D Objects' scene object and
 * emits for about a quarter second after each shot. Shutdown destroys both before the base
 * shutdown.
 */
using Priralin;

using UnityEngine;

//=============================================================================
public class RenderObject_SpriteAnim_Vehicle_LowRider : RenderObject_SpriteAnim_Vehicle
{
	/// <summary>
	/// Counts updates without a shot while the flash is active; reset to 0 on each firing frame.
	/// </summary>
	int updatesSinceMuzzleFlashActive;
	UIControl_DrawCall muzzleFlash;
	DEObject_Vehicle_LowRider lowRider;

	GameObject machineGunSmoke = null;
	float timeSinceLastShot = 0.0f;

	//=============================================================================
	public RenderObject_SpriteAnim_Vehicle_LowRider(DEObject_Vehicle_LowRider lowRider) : base(lowRider)
	{
		this.lowRider = lowRider;
	}
	
	//=============================================================================
	public override void Shutdown()
	{
		if (machineGunSmoke != null)
		{
			UnityEngine.Object.Destroy(machineGunSmoke);
			machineGunSmoke = null;
		}

		if (muzzleFlash != null)
		{
			muzzleFlash.RemoveFromTree();
			muzzleFlash = null;
		}

		base.Shutdown();
	}

	//=============================================================================
	public override void Update()
	{
		base.Update();

		Update_MuzzleFlash();
		Update_MuzzleSmoke();
	}

	//=============================================================================
	private void Update_MuzzleFlash()
	{
		if (lowRider.firedMachineGun)
		{
			if (muzzleFlash == null)
			{
				// Built on the first shot. If the sprite is missing this stays null and creation
				// is retried on the next shot.
				muzzleFlash = CreateMuzzleFlash("sniper_muzzle_1");
			}

			if (muzzleFlash != null)
			{
				Vector3 shot_origin = lowRider.lastMachineGunShotOrigin;
				Vector3 muzzleOffset = lowRider.CalcFacingOffset();

				Vector2 muzzle_position_on_screen = Map.MapToUI3D_Legacy(shot_origin);
				muzzleFlash.info.offset = muzzle_position_on_screen.x + "," + muzzle_position_on_screen.y;
				muzzleFlash.position = new Vector2(muzzle_position_on_screen.x, muzzle_position_on_screen.y);
				// Puts the flash 0.01 below the vehicle's own z offset.
				muzzleFlash.info.zOffset = ComputeZOffset(lowRider.position2D) - 0.01f;

				// Projecting the origin and the origin plus the facing offset gives a screen-space
				// direction. Its Atan2 angle, in degrees, rotates the sprite to match the
				// vehicle's facing.
				Vector2 p1 = Map.MapToUI3D_Legacy(shot_origin + muzzleOffset);
				Vector2 p2 = Map.MapToUI3D_Legacy(shot_origin);

				Vector2 d = p1 - p2;
				float angle = Mathf.Atan2(d.y, d.x);

				muzzleFlash.GetGameObject().transform.localRotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, angle * Mathf.Rad2Deg));

				float muzzle_flash_scale = 1.0f;
				muzzleFlash.GetGameObject().transform.localScale = Vector3.one * muzzle_flash_scale;

				muzzleFlash.GetGameObject().SetActive(true);
				muzzleFlash.Update();
				updatesSinceMuzzleFlashActive = 0;
			}
		}
		else
		{
			if (muzzleFlash != null && muzzleFlash.GetGameObject() != null && muzzleFlash.GetGameObject().activeSelf)
			{
				updatesSinceMuzzleFlashActive++;
				// The flash stays up for one more update after firing stops and is hidden on the
				// second update without a shot.
				if (updatesSinceMuzzleFlashActive >= 2)
				{
					muzzleFlash.GetGameObject().SetActive(false);
				}
			}
		}
	}

	//=============================================================================
	private void Update_MuzzleSmoke()
	{
		// Don't display any of the smoke stuff on low quality
		if (DEQualitySettings.uiLowQuality)
		{
			return;
		}

		// Instantiate the Machine Gun Smoke if the low rider has fired
		if (lowRider.firedMachineGun)
		{
			if (machineGunSmoke == null)
			{
				if (drawCall != null && drawCall.GetGameObject() != null)
				{
					// Loaded from Resources and parented under '/3D Objects', so the shot origin
					// is later applied as a local position there.
					machineGunSmoke = GameObject.Instantiate(Resources.Load<GameObject>("Effects/LowRiderMachineGunSmoke")) as GameObject;

					if (machineGunSmoke != null)
					{
						machineGunSmoke.name = "lowrider_machine_gun_smoke";
					}

					machineGunSmoke.transform.parent = GameObject.Find("/3D Objects").transform;
				}
			}

			timeSinceLastShot = 0.0f;
		}

		// Update the position of the Machine Gun Smoke
		if (machineGunSmoke != null)
		{
			machineGunSmoke.transform.localPosition = lowRider.lastMachineGunShotOrigin;

			// Advances by a fixed 1/60 second per update rather than Time.deltaTime, so the 0.25
			// limit lasts about 15 updates whatever the frame rate.
			timeSinceLastShot += 1.0f / 60.0f;
			machineGunSmoke.GetComponent<ParticleSystem>().enableEmission = (timeSinceLastShot < 0.25f);
		}
	}

	//=============================================================================
	private UIControl_DrawCall CreateMuzzleFlash(string spriteId)
	{
		UITextureAtlas atlas = UISystem.GetTextureAtlas("buildings1Atlas", true);
		UISprite sprite = atlas.FindSprite(spriteId);
		if (sprite == null)
		{
			DEDebug.LogError("Unable to find muzzle flash spriteId=" + spriteId);
			return null;
		}

		UIControl_DrawCall drawCall = new UIControl_DrawCall();
		drawCall.SetInfo(new UIControlInfo());
		drawCall.MakeInfoUnique();
		drawCall.info.atlasId = UISystem.MakeIdFromResourcePath(lowRider.spreadsheet.atlasPath);
		drawCall.info.materialPath = lowRider.spreadsheet.materialPath;
		drawCall.info.id = "lowRiderMuzzleFlash";
		drawCall.info.size = "1,1";


		drawCall.Add(RenderObject_Structure.CreateAlignedSprite(sprite));

		// The draw call is added to the map root and updated once to build it, then detached
		// again, so the caller gets a built but unparented control.
		Map.mapRoot.Add(drawCall);
		drawCall.Update();
		drawCall.parent.Remove(drawCall);
		
		return drawCall;
	}
}
