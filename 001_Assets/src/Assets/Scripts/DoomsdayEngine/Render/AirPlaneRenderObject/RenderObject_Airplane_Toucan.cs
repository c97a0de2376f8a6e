/*
 * Renders the Super Tucano with a health bar and spot shadow, enabling extra model parts by level.
 * Its Update applies the pitch rule, the 400-update fade outside battle mode and the 60-update
 * restart in battle mode. ResetEngineNoise restarts the update count and plays the loop again.
 */
using UnityEngine;

public class RenderObject_Airplane_Toucan
    :   RenderObject_Airplane
{
	int updateCount = 0;

    // Constructor
	public RenderObject_Airplane_Toucan( DEObject_Unit_Air_Airplane_Propeller airplane )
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
			return "FBX/SuperTucano/SuperTucano";
		}
	}

	protected override string smokeTrailPrefab
	{
		get {
			return "Effects/AirplaneSmokeTrail";
		}
	}

	protected override string flyAudioId
	{
		get {
			return "airplane_fly_loop";
		}
	}

	protected override void PostCreateGameObject( GameObject go )
	{
		// Both upgrade parts are hidden first, then shown cumulatively: levels 3 to 4 show
		// TucanoL02, and level 5 and up shows both parts.
		go.transform.Find("TucanoL02").gameObject.SetActive( false );
		go.transform.Find("TucanoL03").gameObject.SetActive( false );

		if(deObject.level >= 3) {
			go.transform.Find("TucanoL02").gameObject.SetActive( true );
		}

		if(deObject.level >= 5) {
			go.transform.Find("TucanoL03").gameObject.SetActive( true );
		}
	}

	public override void Update()
	{
		base.Update();

		updateCount++;

		if(airplane.hitPoints > 0) {
			AudioChannel audio = AudioManager.GetChannelByHandler( engineSoundAudioHandler );
			if( audio != null ) {

				audio.SetPitch( 1.2f + (airplane.pitch / airplane.maxPitch) * 0.3f);
			}
		}

		// After 400 updates outside battle mode, the loop fades over three seconds;
		// ResetEngineNoise sets the count back to zero.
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
						// A null result is treated as no fly loop playing, so a new one is
						// started.
						if(AudioManager.IsClipPlaying(flyAudioId) == null)
						{
							engineSoundAudioHandler = AudioManager.Play(flyAudioId, deObject);
						}
					}
				}
			}
		}
	}

	public void ResetEngineNoise() {
		updateCount = 0;
		engineSoundAudioHandler = AudioManager.Play(flyAudioId, deObject);
	}
}
