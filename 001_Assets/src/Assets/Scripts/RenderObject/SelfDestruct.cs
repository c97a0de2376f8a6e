using UnityEngine;

/// <summary>
/// Destroys its game object once time (seconds) has passed, e.g. a sound or a smoke trail left behind.
/// </summary>
public class SelfDestruct : MonoBehaviour
{
	public float time;

	void Update()
	{
		time -= Time.deltaTime;
		if (time <= 0f)
		{
			Destroy(gameObject);
		}
	}
}
