/*
 * Fades every draw call under the owner from transparent to opaque over totalTime seconds, after
 * an optional delay. The draw calls are collected on the first update, and the static SetAlpha is
 * shared with the other fade handlers.
 */
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class UIHandler_AlphaFadeIn : UIControlHandler
{
	public float totalTime = 0.20f;
	public float delay = 0f;

	private List<UIControl_DrawCall> drawCalls;
	private float timer;

	public UIHandler_AlphaFadeIn()
	{
	}

	public override bool Update()
	{
		if (drawCalls == null)
		{
			var container = owner as UIControl_Container;
			drawCalls = container != null ? container.FindControls<UIControl_DrawCall>() : new List<UIControl_DrawCall>();
			// A negative start keeps the alpha at 0 until the delay has passed.
			timer = -delay;
		}

		timer += Time.deltaTime;
		// With totalTime 0.2 and delay 0.1, after 0.2 s the timer is 0.1, so alpha is 0.5.
		float alpha = Mathf.Clamp01(timer / totalTime);
		for (int i = 0; i < drawCalls.Count; i++)
		{
			SetAlpha(drawCalls[i], alpha);
		}
		// Returns true only while the fade is unfinished.
		return alpha < 1f;
	}

	/// <summary>
	/// Skips draw calls without a game object or a unique material.
	/// </summary>
	public static void SetAlpha(UIControl_DrawCall drawCall, float alpha)
	{
		if (drawCall.hasGameObject && drawCall.uniqueMaterial != null)
		{
			Color color = drawCall.uniqueMaterial.color;
			color.a = alpha;
			drawCall.uniqueMaterial.color = color;
		}
	}
}
