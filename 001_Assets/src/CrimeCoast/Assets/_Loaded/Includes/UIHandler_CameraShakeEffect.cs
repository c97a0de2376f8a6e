/*
 * Shakes the map camera horizontally for totalTime seconds with a triangle wave whose amplitude
 * fades linearly to zero, then clears the offset and ends. The amplitude grows with map zoom
 * between minMagnitude and maxMagnitude. A PlayerPrefs switch turns the effect off.
 */
using UnityEngine;
using Priralin;

public class UIHandler_CameraShakeEffect : UIControlHandler
{
	float timer = 0;

	public float totalTime = 0.5f;
	public float frequency = 80;
	public float maxMagnitude = 10;
	public float minMagnitude = 5;
	
	/// <summary>
	/// Linear blend by Map.zoomPercentage; at 0.5 with the defaults 5 and 10 it gives 7.5 pixels.
	/// </summary>
	float magnitudePixels { get { return minMagnitude + Map.zoomPercentage * (maxMagnitude - minMagnitude); } }
	
	public void ResetTimer()
	{
		timer = 0;
	}
	
	public override bool Update()
	{
		if( PlayerPrefs.GetInt("DebugRender.CameraShake",1) != 1 )
		{
			return false;
		}

		timer += Time.deltaTime;

		// Zeroing the offset and refreshing the camera before returning false leaves the camera
		// back at its normal position.
		if( timer > totalTime )
		{
			timer = 0;
			Map.additionalCameraOffset = Vector2.zero;
			Map.UpdateCamera();
			return false;
		}
		
		float factor = 1 - (timer / totalTime);
		
		Map.additionalCameraOffset = new Vector2( DEMath.TriangleWaveP4( timer * frequency ) * magnitudePixels * factor, 0 );
		Map.UpdateCamera();

		return true;
	}
	
}
