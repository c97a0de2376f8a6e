/*
 * Fades every draw call under the owner from opaque to transparent over totalTime seconds. It
 * reuses the fade-in's SetAlpha.
 */
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class UIHandler_AlphaFadeOut : UIControlHandler
{
	public float totalTime = 0.20f;

	private List<UIControl_DrawCall> drawCalls;
	private float timer;

	public UIHandler_AlphaFadeOut()
	{
	}

	public override bool Update()
	{
		if (drawCalls == null)
		{
			var container = owner as UIControl_Container;
			drawCalls = container != null ? container.FindControls<UIControl_DrawCall>() : new List<UIControl_DrawCall>();
			timer = 0f;
		}

		timer += Time.deltaTime;
		// After 0.05 s of 0.2, the alpha is 1 - 0.25 = 0.75.
		float alpha = 1f - Mathf.Clamp01(timer / totalTime);
		for (int i = 0; i < drawCalls.Count; i++)
		{
			UIHandler_AlphaFadeIn.SetAlpha(drawCalls[i], alpha);
		}
		// Becomes false once the alpha reaches 0.
		return alpha > 0f;
	}
}
