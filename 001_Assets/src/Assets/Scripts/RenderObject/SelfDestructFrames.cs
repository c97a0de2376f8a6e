using UnityEngine;

/// <summary>
/// Destroys its game object after it has been shown for the given number of frames (e.g. a muzzle flash).
/// </summary>
public class SelfDestructFrames : MonoBehaviour
{
	public int frames;

	void Update()
	{
		frames--;
		if (frames <= 0)
		{
			Destroy(gameObject);
		}
	}
}
