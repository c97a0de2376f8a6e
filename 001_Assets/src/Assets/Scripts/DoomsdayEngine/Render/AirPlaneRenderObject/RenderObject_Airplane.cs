/*
 * Renders an air unit as a 3D prefab that follows its simulation object. The first Update calls
 * Init, which instantiates the prefab, lets subclasses adjust it in PostCreateGameObject, attaches
 * a smoke trail unless UI quality is low, creates an optional spot shadow and starts the engine
 * sound. Each Update then copies position and orientation from the airplane. When hit points reach
 * zero and quality is not low, it swaps in falling effects once. Subclasses supply the prefab,
 * smoke and audio ids through abstract properties, and Shutdown releases the smoke, the prefab
 * instance, the shadow and the sound.
 */
using UnityEngine;
using Priralin;

public abstract class RenderObject_Airplane
    : RenderObject
{
	protected GameObject            gameObject;
	protected DEObject_Unit_Air_Airplane airplane;
    /// <summary>
    /// Set once the death effects are spawned, so Update spawns them only once per render object.
    /// </summary>
    protected bool                  createdExplosion;
    /// <summary>
    /// Handle returned by AudioManager.Play; a negative value means no sound is tracked, and
    /// StopSound and FadeOutEngineSound check this before acting.
    /// </summary>
    protected int engineSoundAudioHandler = -1;
	protected Priralin.UIControl_DrawCall shadowDrawCall;

	protected virtual Vector3 smokeEmitterOffset {
		get {
			return Vector3.zero;
		}
	}

	protected virtual Quaternion smokeEmitterRotation {
		get {
			return Quaternion.identity;
		}
	}

	protected virtual string fallingSoundId {
		get {
			return "airplane_falling";
		}
	}

    public RenderObject_Airplane(DEObject_Unit_Air_Airplane airplane)
        : base(airplane)
    {
        this.airplane = airplane;
    }

	protected abstract bool createSpotShadow { get; }

	protected void CreateShadowDrawcall()
	{
		// Returns early when a shadow already exists or the subclass opts out, so repeated calls
		// create at most one shadow.
		if(shadowDrawCall != null || !createSpotShadow) {
			return;
		}

		shadowDrawCall = UISystem.CreateControl<UIControl_DrawCall>( "unit_spotShadow" );
		if(shadowDrawCall == null || deObject == null )
		{
			Debug.LogError( "Unable to create shadowDrawCall" );
			return;
		}

		shadowDrawCall.MakeInfoUnique();

		// Size is written as a "width,height" string, here 130 by 130.
		shadowDrawCall.info.size = (130f)+","+(130f);

		shadowDrawCall.info.zOffset = -974f;

		// Once added to the map root, the shadow is moved each Update to the UI position of the
		// object's 2D position.
		Map.mapRoot.Add<UIControl_DrawCall>( shadowDrawCall );
	}

	protected abstract string prefabPath { get; }

	protected abstract string smokeTrailPrefab { get; }

	protected abstract string flyAudioId { get; }

	/// <summary>
	/// Instead of being destroyed with the plane, the child named "smoke" is re-parented to the
	/// plane's parent, its emission is stopped and a SelfDestruct with time 1 is added, so
	/// particles already emitted can linger briefly. Any "Sparks" child is destroyed at once.
	/// Nothing happens when the prefab or the smoke child is absent.
	/// </summary>
	protected void DetachAndDestroySmoke()
	{
		if(gameObject != null) {
			Transform smokeTransform = gameObject.transform.Find("smoke");
			if(smokeTransform != null) {
				var tmpgo = smokeTransform.gameObject;
				if(tmpgo != null) {
					tmpgo.transform.parent = gameObject.transform.parent;
					tmpgo.AddComponent<SelfDestruct>().time = 1f;
					tmpgo.GetComponent<ParticleSystem>().enableEmission = false;
					Transform sparkTransform = tmpgo.transform.Find("Sparks");
					if(sparkTransform != null) {
						GameObject.Destroy(sparkTransform.gameObject);
					}
				}
			}
		}
	}

    public override void Shutdown()
    {
	    // The smoke is detached before the prefab is destroyed; otherwise Unity would destroy it
	    // along with its parent.
	    DetachAndDestroySmoke();
	    if ( gameObject != null )
		{
			Object.Destroy( gameObject );
			gameObject = null;
		}

		if(shadowDrawCall != null) {

			shadowDrawCall.RemoveFromTree();
			shadowDrawCall = null;
		}

        StopSound();
        base.Shutdown();
    }

    public void StopSound()
    {
        if (engineSoundAudioHandler >= 0)
        {
            AudioManager.Stop(engineSoundAudioHandler);
            engineSoundAudioHandler = -1;
        }
    }

    public void FadeOutEngineSound()
    {
        if (engineSoundAudioHandler >= 0)
        {
            // The handle is cleared only when FadeOutAndKill reports success; on false it is kept,
            // so a later stop or fade can still reach the sound.
            if (AudioManager.FadeOutAndKill(engineSoundAudioHandler, 3f))
            {
                engineSoundAudioHandler = -1;
            }
        }
    }

	protected virtual void PostCreateGameObject( GameObject go )
	{
		
	}

    private void Init()
    {
		// Requires a loadable prefab at prefabPath and a scene object at "/3D Objects" for the
		// parenting below.
		gameObject = Object.Instantiate(Resources.Load(prefabPath)) as GameObject;
		
        // Parent under the 3D root object
		gameObject.transform.parent = GameObject.Find("/3D Objects").transform;
		
        gameObject.transform.localScale = Vector3.one;
		gameObject.transform.localRotation = Quaternion.identity;

		// Runs after the transform is reset and before the smoke is attached, so subclasses toggle
		// level variants on a fresh instance.
		PostCreateGameObject( gameObject);

		// On low UI quality no smoke trail is created, so DetachAndDestroySmoke later finds
		// nothing to detach.
		if ( DEQualitySettings.uiLowQuality == false )
		{
			GameObject smoke = InstantiatePrefabUnderGameObject( gameObject.transform, 
																 smokeTrailPrefab, 
																 "smoke" );

			if ( smoke != null )
			{
				// Offset and rotation are local to the plane and come from the subclass overrides,
				// which default to zero and identity.
				smoke.transform.localPosition = smokeEmitterOffset;
				smoke.transform.localRotation = smokeEmitterRotation;
			}
		}

		CreateShadowDrawcall();

		StartEngineSound();
    }

	protected virtual void StartEngineSound()
	{
		engineSoundAudioHandler = AudioManager.Play(flyAudioId, deObject);
	}

    public override void Update()
    {
        // Lazy init
		if ( gameObject == null )
		{
			Init();
		}

		// The model follows position3D, while the shadow below follows position2D.
		gameObject.transform.localPosition = deObject.position3D;
		DEMath.Quaternion orientation = airplane.ComputeOrientation();

		// The engine's DEMath.Quaternion is copied field by field into a Unity Quaternion.
		gameObject.transform.localRotation = new Quaternion(
			orientation.x,
			orientation.y,
			orientation.z,
			orientation.w);

		// The engine loop is replaced by the falling sound, a mid-air explosion and falling smoke
		// are spawned under the plane, and the normal trail is detached. On low quality none of
		// this happens and createdExplosion stays false.
		if(airplane.hitPoints <= 0 && !createdExplosion && DEQualitySettings.uiLowQuality == false)
		{
            StopSound();
            engineSoundAudioHandler = AudioManager.Play(fallingSoundId, deObject);
            InstantiatePrefabUnderGameObject(gameObject.transform, "Effects/AirplaneMidAirExplosion", "explosion");
            DetachAndDestroySmoke();
            InstantiatePrefabUnderGameObject(gameObject.transform, "Effects/AirplaneFallingSmoke", "falling_smoke");
            createdExplosion = true;
		}

		if ( shadowDrawCall != null ) {
			shadowDrawCall.position = Map.MapToUI( deObject.position2D );
		}

        base.Update();
    }

	public override void Reposition()
    {
        base.Reposition();
    }
	
	public override void ApplyTintColor( Color tintColor )
    {
        base.ApplyTintColor( tintColor );
    }
	
	public override  void Recreate()
    {
        base.Recreate();
	}

    public GameObject GetGameObject() { return gameObject; }
}
