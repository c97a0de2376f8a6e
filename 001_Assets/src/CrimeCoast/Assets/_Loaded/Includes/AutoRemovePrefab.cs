using UnityEngine;

/// <summary>
/// Put on an effect prefab: removes the effect after <see cref="time"/> seconds.
/// UIHandler_AutoRemove takes the time over (and removes this component) when the prefab sits in a UI control.
/// </summary>
public class AutoRemovePrefab : MonoBehaviour
{
	public float time = 1f;

	void Update()
	{
		time -= Time.deltaTime;
		if (time <= 0f)
		{
			Destroy(gameObject);
		}
	}
}
