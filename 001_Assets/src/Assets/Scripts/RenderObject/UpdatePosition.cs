using UnityEngine;

/// <summary>
/// Keeps an effect at a moving world position: each frame its local position is what positionFunc returns.
/// </summary>
public class UpdatePosition : MonoBehaviour
{
	public System.Func<Vector3> positionFunc;

	void Update()
	{
		if (positionFunc != null)
		{
			transform.localPosition = positionFunc();
		}
	}
}
