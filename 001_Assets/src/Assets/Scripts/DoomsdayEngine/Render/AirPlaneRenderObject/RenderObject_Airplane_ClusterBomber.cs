/*
 * Renders the cluster bomber with a health bar and spot shadow, turns on the model parts for its
 * level band, and raises the engine loop's pitch with the airplane's pitch.
 */
using UnityEngine;

public class RenderObject_Airplane_ClusterBomber
    :   RenderObject_Airplane
{
    // Constructor
    public RenderObject_Airplane_ClusterBomber(DEObject_Unit_Air_Airplane_Propeller_ClusterBomber airplane)
        : base(airplane)
    {
        AddChild( new RenderObject_ProgressBar_Health( airplane ) );
    }

	protected override bool createSpotShadow {
		get {
			return true;
		}
	}

	protected override string prefabPath
	{
		get {
			return "FBX/ClusterBomber/ClusterBomber";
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
		get{
			return "airplane_fly_loop";
		}
	}

	protected override void PostCreateGameObject( GameObject go )
	{
		// Levels up to 4 enable only the level-1 propeller, 5 to 7 enable the level-2 body and
		// propeller, and higher levels enable the level-3 pair. Other parts keep the prefab's own
		// active state.
		if(deObject.level <= 4) {
			go.transform.Find("Plane_Level01_Prop").gameObject.SetActive( true );
		} else if(deObject.level <= 7){
			go.transform.Find("Plane_Level02").gameObject.SetActive( true );
			go.transform.Find("Plane_Level02_Prop").gameObject.SetActive( true );
		} else {
			go.transform.Find("Plane_Level03").gameObject.SetActive( true );
			go.transform.Find("Plane_Level03_Prop").gameObject.SetActive( true );
		}
	}

	public override void Update()
	{
		base.Update();

		if(airplane.hitPoints > 0) {
			AudioChannel audio = AudioManager.GetChannelByHandler( engineSoundAudioHandler );
			if( audio != null ) {

				// Pitch runs from 1 when the airplane's pitch is zero up to 1.3 when it equals
				// maxPitch.
				audio.SetPitch( 1f + (airplane.pitch / airplane.maxPitch) * 0.3f);
			}
		}	    
	}
}
