/*
 * Renders a chopper with a health bar, a level-specific model variant and a spot shadow. The
 * engine loop is not started at init. Each Update runs the base logic, then Update_EngineSound
 * starts or stops the loop as the chopper takes off or lands, and the pitch follows the airplane's
 * pitch. Outside battle mode the sound fades after 400 updates; in battle mode it is restarted
 * every 60 updates if no clip with the fly id is playing. Over a mansion tile, the shadow is
 * placed using the 3D position with z set to 1.1.
 */
using UnityEngine;

public class RenderObject_Airplane_Chopper
    :   RenderObject_Airplane
{
	/// <summary>
	/// Counts Update calls and drives the 400-update fade and the 60-update restart check; nothing
	/// in this class resets it.
	/// </summary>
	int updateCount = 0;
	/// <summary>
	/// Counts loop starts since the last landing; outside battle mode, only the first take-off
	/// after a landing plays the loop.
	/// </summary>
	int playedTimes = 0;

    // Constructor
	public RenderObject_Airplane_Chopper( DEObject_Unit_Air_Airplane_Propeller airplane )
		: base( airplane )
    {
        AddChild( new RenderObject_ProgressBar_Health( airplane ) );
    }

	protected override bool createSpotShadow
	{
		get {
			return true;
		}
	}

	protected override string prefabPath
	{
		get {
			return "FBX/Chopper/Chopper";
		}
	}

	protected override string smokeTrailPrefab
	{
		get {
			return "Effects/ChopperSmokeTrail";
		}
	}

	protected override string flyAudioId
	{
		get {
			return "airplane_chopper_loop";
		}
	}

	protected override Vector3 smokeEmitterOffset {
		get {
			return new Vector3( -0.601f, 0, -0.091f );
		}
	}

	protected override Quaternion smokeEmitterRotation {
		get {
			return Quaternion.Euler(0f, 180f, 0f);
		}
	}

	protected override string fallingSoundId {
		get {
			return "chopper_falling";
		}
	}

	protected override void PostCreateGameObject( GameObject go )
	{
		// Level 5 and up shows ChopperL03, levels 3 to 4 show ChopperL02, and lower levels show
		// ChopperL01. All three children must exist in the prefab for these Find calls.
		if(deObject.level >= 5) {
			go.transform.Find("ChopperL01").gameObject.SetActive( false );
			go.transform.Find("ChopperL02").gameObject.SetActive( false );
			go.transform.Find("ChopperL03").gameObject.SetActive( true );
		} else if(deObject.level >= 3) {
			go.transform.Find("ChopperL01").gameObject.SetActive( false );
			go.transform.Find("ChopperL02").gameObject.SetActive( true );
			go.transform.Find("ChopperL03").gameObject.SetActive( false );
		} else {
			go.transform.Find("ChopperL01").gameObject.SetActive( true );
			go.transform.Find("ChopperL02").gameObject.SetActive( false );
			go.transform.Find("ChopperL03").gameObject.SetActive( false );
		}
	}

	protected override void StartEngineSound() {
		// do nothing, handled in Update_EngineSound
	}

	private void Update_EngineSound() {

		// Dead choppers are skipped here; base Update has already switched them to the falling
		// sound.
		if(deObject != null && deObject.hitPoints > 0) {

			var chopper = deObject as DEObject_Unit_Air_Airplane_Propeller_Chopper;

			if( !chopper.isLanded && engineSoundAudioHandler < 0 ) {

				if( deObject.world.battleMode || playedTimes <= 0 ) {
					engineSoundAudioHandler = AudioManager.Play( flyAudioId, deObject );
					playedTimes++;
				}
			} else if(chopper.isLanded && engineSoundAudioHandler > 0) {
				AudioManager.Stop( engineSoundAudioHandler );
				engineSoundAudioHandler = -1;

			}

			if(chopper.isLanded) {
				playedTimes = 0;
			}
		}
	}

	public override void Update()
    {
		base.Update();

		Update_EngineSound();

		updateCount++;

		if(airplane.hitPoints > 0) {
			AudioChannel audio = AudioManager.GetChannelByHandler( engineSoundAudioHandler );
			if( audio != null ) {

				// Pitch runs from 1.2 when the airplane's pitch is zero up to 1.5 when it equals
				// maxPitch.
				audio.SetPitch( 1.2f + (airplane.pitch / airplane.maxPitch) * 0.3f);
			}
		}

		if(updateCount > 400)
		{
			if(deObject.world != null)
			{
				if(!deObject.world.battleMode)
				{
					if(engineSoundAudioHandler >= 0)
					{
						FadeOutEngineSound();
					}
				}
			}
		}

		if(updateCount % 60 == 0)
		{
			if(deObject != null && deObject.world != null)
			{
				if(deObject.world.battleMode)
				{
					if(deObject.hitPoints > 0)
					{
						if(AudioManager.IsClipPlaying(flyAudioId) == null)
						{
							engineSoundAudioHandler = AudioManager.Play(flyAudioId, deObject);
						}
					}
				}
			}
		}

		if ( shadowDrawCall != null )
		{
			if ( deObject != null && deObject.world != null && Map.IsWithinBounds( deObject.position2D) ) {

				// The navigation grid entry at the chopper's tile decides whether it is over a
				// mansion.
				object obj = deObject.world.navigationGrid[Map.PositionToTileIndex(deObject.position2D)];
				if(obj is DEObject_Mansion) {
					Vector3 pos = deObject.position3D;
					pos.z = 1.1f;
					shadowDrawCall.position = Map.MapToUI3D( pos );
				}
			}


		}
    }
}
