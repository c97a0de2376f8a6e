/*
 * Bobs the owner upward by |sin| of time, up to distance.
 */
using UnityEngine;
using Priralin;

/// <summary>Moves the tutorial hand ("tutorial_hand") up and down as if tapping.</summary>
public class UIHandler_TranslateTutorialHand : UIControlHandler
{
	public float distance = 20f;
	public float speed = 4f;

	private float timer = 0f;
	private Vector2 appliedOffset = Vector2.zero;

	public override bool Update()
	{
		timer += Time.deltaTime;
		Vector2 offset = new Vector2(0f, Mathf.Abs(Mathf.Sin(timer * speed)) * distance);
		// Only the change from last frame's offset is added, so the base position is kept.
		owner.position += offset - appliedOffset;
		appliedOffset = offset;
		owner.Realign();
		return true;
	}

	public override void OnRemove()
	{
		if (owner != null)
		{
			// Takes the bob back off when the handler is removed.
			owner.position -= appliedOffset;
			appliedOffset = Vector2.zero;
		}
	}
}
