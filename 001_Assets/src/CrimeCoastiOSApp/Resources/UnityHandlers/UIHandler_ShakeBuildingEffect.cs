/*
 * Each Start jolts the owning draw call's game object by random offsets that shrink to nothing
 * over duration seconds.
 */
using UnityEngine;
using Priralin;

/// <summary>Shakes a structure's draw call for a moment when it takes damage.</summary>
public class UIHandler_ShakeBuildingEffect : UIControlHandler
{
	public float duration = 0.25f;
	public float amplitude = 3f;

	private float timer = 0f;
	private Vector3 appliedOffset = Vector3.zero;

	public UIHandler_ShakeBuildingEffect()
	{
	}

	public void Start()
	{
		// Until this is called, the timer is 0 and nothing moves.
		timer = duration;
	}

	public override bool Update()
	{
		var drawCall = owner as UIControl_DrawCall;
		if (drawCall == null || !drawCall.hasGameObject)
		{
			return true;
		}

		Transform t = drawCall.GetGameObject().transform;
		// Removes last frame's offset before adding a new one, so the object never drifts from its
		// place.
		t.localPosition -= appliedOffset;
		appliedOffset = Vector3.zero;

		if (timer > 0f)
		{
			timer -= Time.deltaTime;
			// Strength falls linearly. With amplitude 3 and half the time left, the offset is
			// within ±1.5.
			float strength = amplitude * Mathf.Clamp01(timer / duration);
			appliedOffset = new Vector3(Random.Range(-strength, strength), Random.Range(-strength, strength), 0f);
			t.localPosition += appliedOffset;
		}
		return true;
	}
}
