/*
 * Keeps a static registry of render objects for game objects and builds the right renderer for
 * each object type through a replaceable factory. Create stores each new object in a list, reusing
 * freed slots. The object's _listIndex ties it to its slot until Remove clears it. Update calls
 * every live object each frame. The remaining helpers spawn UI controls, camera shakes and 3D
 * particle prefabs under the map. Most of them do nothing when enabled is false.
 */
using Priralin;
using UnityEngine;
using System.Collections.Generic;

public static class RenderObjectManager
{
	/// <summary>
	/// Gates Create, Update, RecreateAll and most effect helpers. ForceUpdate ignores it, as do
	/// CreateGiveCurrencyEffect and CreateUIEffect.
	/// </summary>
	public static bool enabled = true;

    public delegate RenderObject CreateFunc(DEObject o);

	/// <summary>
	/// May contain null holes left by Remove. Indices stay stable because the list never shrinks.
	/// </summary>
	private static List<RenderObject> objects = new List<RenderObject>();
	/// <summary>
	/// Stack of freed indices into objects, reused last-in first-out.
	/// </summary>
	private static List<int> availableSlots = new List<int>();

	/// <summary>
	/// Can be replaced to change which renderer each object gets. The static constructor installs
	/// DefaultCreateFunc.
	/// </summary>
	public static CreateFunc createFunc = null;

	static RenderObjectManager() 
	{
		createFunc = DefaultCreateFunc;
	}

	/// <summary>
	/// A null factory result is returned without being registered. Freed slots are reused newest
	/// first: after removing slots 2 and then 5, the next object goes into slot 5.
	/// </summary>
	public static RenderObject Create(DEObject o)
	{
		if (!enabled) return null;
		
		RenderObject result = createFunc(o);
		
		if (result != null)
		{
			if (availableSlots.Count > 0)
			{
				int slot = availableSlots[availableSlots.Count - 1];
				availableSlots.RemoveAt(availableSlots.Count - 1);
				objects[slot] = result;
				result._listIndex = slot;
			}
			else
			{
				objects.Add(result);
				result._listIndex = objects.Count - 1;
			}
		}
		
		return result;
	}
	
    /// <summary>
    /// The checks are independent, not an else chain, so when an object matches several types the
    /// last matching line wins and the order of lines matters. The exception is the projectile
    /// pair: the else keeps the pooled Shot renderer from replacing the CannonShot one. Types that
    /// match nothing return null, and so do Toucan shots in low UI quality.
    /// </summary>
    public static RenderObject DefaultCreateFunc(DEObject o)
	{
		RenderObject result = null;
		
		if (o is DEObject_UnitProducer) result = new RenderObject_UnitProducer(o as DEObject_UnitProducer);
		if (o is DEObject_House) result = new RenderObject_House(o as DEObject_House);
		if (o is DEObject_Wall) result = new RenderObject_Wall(o as DEObject_Wall);
		if (o is DEObject_Road) result = new RenderObject_Road(o as DEObject_Road);
		if (o is DEObject_GuardTower) result = new RenderObject_GuardTower(o as DEObject_GuardTower);
		if (o is DEObject_MachineGun) result = new RenderObject_MachineGun(o as DEObject_MachineGun);
		if (o is DEObject_Mortar) result = new RenderObject_Mortar(o as DEObject_Mortar);
		if (o is DEObject_Projectile_CannonShot) result = new RenderObject_Projectile_CannonShot(o as DEObject_Projectile);
		else if (o is DEObject_Projectile_Shot) result = RenderObject_Projectile_Shot.GetFromPool(o as DEObject_Projectile_Shot);
		if (o is DEObject_Projectile_Grenade) result = new RenderObject_SpriteAnim_SimpleAnim(o, "Atlases/units1Atlas", "grenade", "roll", "Atlases/units1Material", showSpotShadow: true, shadowSizePixels: 0.5f * 35f);
		if (o is DEObject_Projectile_ClusterBomb) result = new RenderObject_SpriteAnim_SimpleAnim(o, "Atlases/buildings2Atlas", "clusterbomb", "roll", "Atlases/buildings2Material", showSpotShadow: true, shadowSizePixels: 0.5f * 35f);
		if (o is DEObject_Projectile_ToucanShot && !DEQualitySettings.uiLowQuality) result = new RenderObject_Projectile_ToucanShot(o);
		if (o is DEObject_C4Bomb) result = new RenderObject_SpriteAnim_SimpleAnim(o, "Atlases/buildings2Atlas", "c4bomb", "flash", "Atlases/buildings2Material", showSpotShadow: false, shadowSizePixels: 0f);
		if (o is DEObject_Projectile_Mortar) result = new RenderObject_Projectile_Mortar(o);
		if (o is DEObject_Bank) result = new RenderObject_Bank(o as DEObject_Bank);
		if (o is DEObject_Warehouse) result = new RenderObject_StorageLifeForce(o as DEObject_Warehouse);
		if (o is DEObject_Lab) result = new RenderObject_ExtractorLifeForce(o as DEObject_Lab);
		if (o is DEObject_Shop) result = new RenderObject_Shop(o as DEObject_Shop);
		if (o is DEObject_Mansion) result = new RenderObject_HighCommand(o as DEObject_Mansion);
		if (o is DEObject_Hutch) result = new RenderObject_Structure(o as DEObject_Hutch);
		if (o is DEObject_Prison) result = new RenderObject_Prison(o as DEObject_Prison);
		if (o is DEObject_Garage) result = new RenderObject_ResearchFacility(o as DEObject_Garage);
		if (o is DEObject_Removable) result = new RenderObject_Removable(o as DEObject_Removable);
		if (o is DEObject_TopPlayerStatue) result = new RenderObject_Structure(o as DEObject_TopPlayerStatue);
		if (o is DEObject_LeaderboardStatue) result = new RenderObject_Structure(o as DEObject_LeaderboardStatue);
		if (o is DEObject_WilderStatue) result = new RenderObject_Structure(o as DEObject_WilderStatue);
		if (o is DEObject_CelestialStatue) result = new RenderObject_Structure(o as DEObject_CelestialStatue);
        if (o is DEObject_Bunker) result = new RenderObject_Bunker(o as DEObject_Bunker);
		if (o is DEObject_Club) result = new RenderObject_Club(o as DEObject_Club);

		if (o is DEObject_Unit_DemExp) result = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_DemExp);
		if (o is DEObject_Unit_Thief) result = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_Thief);
		if (o is DEObject_Unit_DerHammer) result = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_DerHammer);
		if (o is DEObject_Unit_Wrecker) result = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_Wrecker);
		if (o is DEObject_Unit_Soldier) result = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_Soldier);
		if (o is DEObject_Unit_Sniper) result = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_Sniper);
		if (o is DEObject_Unit_Grenadier) result = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_Grenadier);
        if (o is DEObject_Unit_Medic) result = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_Medic);
        if (o is DEObject_Unit_NPC_Builder) result = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_NPC_Builder);

		if (o is DEObject_Vehicle_Van) result = new RenderObject_SpriteAnim_Unit(o as DEObject_Vehicle_Van);

		// All three trap kinds use the same trap renderer, built from the base trap type.
		if (o is DEObject_Trap_Jaws) result = new RenderObject_Structure_Trap(o as DEObject_Trap);
		if (o is DEObject_Trap_Mine) result = new RenderObject_Structure_Trap(o as DEObject_Trap);
		if (o is DEObject_Trap_AntiAir) result = new RenderObject_Structure_Trap(o as DEObject_Trap);
        
		if (o is DEObject_ElectricTower) result = new RenderObject_ElectricTower(o as DEObject_ElectricTower);
		
		if (o is DEObject_Unit_Biker) result = new RenderObject_SpriteAnim_Unit_Hero(o as DEObject_Unit_Biker);
		if (o is DEObject_Unit_Sylvester) result = new RenderObject_SpriteAnim_Unit_Hero(o as DEObject_Unit_Sylvester);
		if (o is DEObject_Unit_Celeste) result = new RenderObject_SpriteAnim_Unit_Hero_Celeste(o as DEObject_Unit_Celeste);
		if (o is DEObject_Unit_Jessie) result = new RenderObject_SpriteAnim_Unit_Hero_Jessie(o as DEObject_Unit_Jessie);

		if (o is DEObject_Unit_Air_Airplane_Propeller_ClusterBomber) result = new RenderObject_Airplane_ClusterBomber(o as DEObject_Unit_Air_Airplane_Propeller_ClusterBomber);
		if (o is DEObject_Unit_Air_Airplane_AAMissile) result = new RenderObject_Airplane_AAMissile(o as DEObject_Unit_Air_Airplane_AAMissile);
		if (o is DEObject_Unit_Air_Airplane_Propeller_Toucan) result = new RenderObject_Airplane_Toucan(o as DEObject_Unit_Air_Airplane_Propeller_Toucan);
		if (o is DEObject_Unit_Air_Airplane_Propeller_Chopper) result = new RenderObject_Airplane_Chopper(o as DEObject_Unit_Air_Airplane_Propeller_Chopper);

		if (o is DEObject_Aura) result = new RenderObject_Aura(o as DEObject_Aura);

		return result;
	}
	
	/// <summary>
	/// Ignores null and objects already removed, since _listIndex is -1 after removal, so calling
	/// it twice is harmless.
	/// </summary>
	public static void Remove(RenderObject o)
	{
		if (o != null && o._listIndex >= 0)
		{
			objects[o._listIndex] = null;
			availableSlots.Add(o._listIndex);
			
			o._listIndex = -1;
		}
	}
	
	public static void Update()
	{
		if (enabled) ForceUpdate();
	}
	
	public static void ForceUpdate()
	{
		// Count is re-read on each pass, so objects appended during the loop are updated in the
		// same frame.
		for (int i = 0; i < objects.Count; ++i)
		{
			if (objects[i] != null) objects[i].Update();
		}
	}
	
	public static UIControl_Prefab CreatePrefabEffect(string prefabPath, Vector3 mapPosition, float duration = 0f, bool useLegacy3DPos = true)
	{
		if (enabled)
		{
			// The map position is converted to a UI position with either the legacy or the current
			// 3D mapping. The result is written into the control's offset string as "x, y".
			Vector2 uiPosition = useLegacy3DPos ? Map.MapToUI3D_Legacy(mapPosition) : Map.MapToUI3D(mapPosition);
			UIControl_Prefab control = UISystem.CreateControl<UIControl_Prefab>("prefab_template");
			control.MakeInfoUnique();
			control.info.resourcePath = prefabPath;
			control.info.zOffset = -990;
			control.info.offset = uiPosition.x + ", " + uiPosition.y;
			// The auto-remove timer is set to duration, with a default of 0.
			UIHandler_AutoRemove handler = control.AddHandler<UIHandler_AutoRemove>();
			handler.timer = duration;
			Map.mapRoot.Add(control);
			return control;
		}
		return null;
	}

	public static void CreateUISystemEffect(string controlId, Vector2 mapPosition)
	{
		if (enabled)
		{
			var control = UISystem.CreateControl(controlId);
			if (control != null)
			{
				var uiPosition = Map.MapToUI(mapPosition);
				control.MakeInfoUnique().offset = uiPosition.x + "," + uiPosition.y;
				Map.mapRoot.Add(control);
			}
		}
	}

	/// <summary>
	/// This overload sets no offset. When objectToFollow is null the control is added with no
	/// follow handler.
	/// </summary>
	public static void CreateUISystemEffect(string controlId, DEObject_Unit objectToFollow)
	{
		if (enabled)
		{
			var control = UISystem.CreateControl(controlId);
			if (control != null)
			{
				if (objectToFollow != null)
				{
					UIHandler_FollowUnit handler = new UIHandler_FollowUnit(objectToFollow);
					control.AddHandler(handler);
				}
				Map.mapRoot.Add(control);
			}
		}
	}

	public static void CameraShakeEffect(float totalTime = 0.5f, float frequency = 80.0f, float minMagnitude = 5.0f, float maxMagnitude = 10.0f)
	{
		if (enabled)
		{
			// Only one shake handler exists on the map root. If a shake is already running, its
			// old parameters are kept and only its timer restarts, so the new arguments are
			// ignored.
			UIHandler_CameraShakeEffect handler = Map.mapRoot.FindHandler<UIHandler_CameraShakeEffect>();
			if (handler == null)
			{
				handler = Map.mapRoot.AddHandler<UIHandler_CameraShakeEffect>();
				handler.totalTime = totalTime;
				handler.frequency = frequency;
				handler.minMagnitude = minMagnitude;
				handler.maxMagnitude = maxMagnitude;
			}
			handler.ResetTimer();
		}
	}

	public static void RecreateAll()
	{
		if (enabled)
		{
			for (int i = 0; objects != null && i < objects.Count; ++i)
			{
				if (objects[i] != null) objects[i].Recreate();
			}
		}
	}

	public static void CreateGiveCurrencyEffect(Vector2 worldPos, DECurrencyType currencyType, int amount)
	{
		// Runs regardless of enabled. It fills the special-currency handler's amount and color
		// prefix and the first sprite's icon for the given currency type.
		UIControl_DrawCall effect = UISystem.CreateControl<UIControl_DrawCall>("giveSpecialCurrency");
		if (effect != null)
		{
			var uiPosition = Map.MapToUI(worldPos);
			effect.MakeInfoUnique().offset = uiPosition.x + "," + uiPosition.y;
			effect.info.zOffset = -1002;
			effect.position = uiPosition;
			effect.FindHandler<UIHandler_GiveSpecialCurrencyEffect>().amount = amount;
			effect.FindHandler<UIHandler_GiveSpecialCurrencyEffect>().stringPrefix = DECurrencyTypeName.GetColor(currencyType);
			effect.FindControl<UIControl_Sprite>(true).MakeInfoUnique().spriteId = DECurrencyTypeName.IconName(currencyType);
			Map.mapRoot.Add(effect);
		}
	}

	public static void CreateTakeHitEffect(DEObject hitObject, Vector2 hitDirection, bool force = false, DEObject attacker = null)
	{
		// Throttles hit effects across all objects through the shared frameLastCreated. For
		// example, with an interval of 3 and an effect at frame 100, frames 101 and 102 are
		// skipped and frame 103 plays. Passing force bypasses this.
		if (!force && Time.frameCount - frameLastCreated < DEQualitySettings.unitHitEffectFrameInterval) return;
		frameLastCreated = Time.frameCount;
		AudioManager.Play(hitObject.takeHitSoundEffectType, hitObject);
        GameObject effect = null;
        // Poison aura hits use a dedicated prefab instead of the hit object's own particle effect.
        if (attacker is DEObject_Aura_Poison)
        {
            effect = Create3DEffect("Effects/TakeHit_Poison", hitObject.position3D);
        }
        else
        {
            effect = Create3DEffect(hitObject.takeHitParticleEffectType, hitObject.position3D);
        }
		if (effect != null) Update3DEffectPositionAndDirection(effect, hitObject.position3D, hitDirection);
	}

	public static GameObject Create3DEffect(string prefabPath, Vector3 worldPosition)
	{
		if (enabled)
		{
			GameObject obj = UIControl_Prefab.InstantiateRandomPrefab(prefabPath);
			// The effect is parented under the scene object named "3D Objects" and takes its
			// layer. worldPosition therefore becomes a position local to that object.
			GameObject objects = GameObject.Find("3D Objects");
			obj.transform.parent = objects.transform;
			obj.layer = objects.layer;
			obj.transform.localPosition = worldPosition;
			obj.transform.localRotation = Quaternion.identity;
			obj.transform.localScale = Vector3.one;
			return obj;
		}
		return null;
	}

	public static GameObject Create3DEffect(string prefabPath, System.Func<Vector3> worldPositionFunc)
	{
		if (worldPositionFunc == null) return null;
		// The position is sampled once now. The UpdatePosition component keeps the function so the
		// effect can keep following it afterwards.
		GameObject obj = Create3DEffect(prefabPath, worldPositionFunc());
		if (obj != null)
		{
			obj.AddComponent<UpdatePosition>().positionFunc = worldPositionFunc;
		}
		return obj;
	}

	public static GameObject Create3DEffectWithDirection(string prefabPath, Vector3 worldPosition, Vector3 direction)
	{
		GameObject obj = Create3DEffect(prefabPath, worldPosition);
		if (obj != null)
		{
			Update3DEffectPositionAndDirection(obj, worldPosition, direction);
		}
		return obj;
	}

	public static void Update3DEffectPositionAndDirection(GameObject obj, Vector3 worldPosition, Vector3 direction)
	{
		obj.transform.localPosition = worldPosition;
		obj.transform.localRotation = Quaternion.identity;
		obj.transform.localScale = Vector3.one;
		// Near-zero directions leave the rotation at identity. Otherwise the object spins about z
		// so that its +y axis points along the direction; z is ignored. For example, (1,0) gives
		// atan2(1,0) = 90°, so it rotates by -90° and +y turns to +x.
		if (direction.sqrMagnitude > 0.0001f)
		{
			direction = direction.normalized;
			Vector3 euler = new Vector3(0.0f, 0.0f, -Mathf.Atan2(direction.x, direction.y) * Mathf.Rad2Deg);
			obj.transform.localRotation *= Quaternion.Euler(euler);
		}
	}

	/// <summary>
	/// Builds a centered 1x1 prefab control but adds it to no parent, so the caller has to attach
	/// it. A duration of zero or less adds no auto-remove handler.
	/// </summary>
	public static UIControl_Prefab CreateUIEffect(string resourcePath, float duration)
	{
		UIControl_Prefab control = UISystem.CreateControl<UIControl_Prefab>("prefab_template");
		control.MakeInfoUnique().resourcePath = resourcePath;
		control.info.zOffset = -10.0f;
		control.info.offset = "50%,50%";
		control.info.size = "1,1";
		if (duration > 0)
		{
			UIHandler_AutoRemove handler = new UIHandler_AutoRemove();
			handler.timer = duration;
			control.AddHandler(handler);
		}
        return control;
    }
	
	/// <summary>
	/// Frame number of the last hit effect, shared by every caller of CreateTakeHitEffect.
	/// </summary>
	private static int frameLastCreated = 0;
}
