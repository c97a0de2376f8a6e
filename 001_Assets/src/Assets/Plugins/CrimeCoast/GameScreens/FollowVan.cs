using UnityEngine;

/// <summary>
/// Keeps an effect (the intro van's nitro) on the van: each frame it moves to the van's world position.
/// </summary>
public class FollowVan : MonoBehaviour
{
	public DEObject_Vehicle_Van van;

	void Update()
	{
		if (van != null)
		{
			transform.localPosition = van.position3D;
		}
	}
}
