using System.Collections.Generic;
using UnityEngine;
using Priralin;

// The glow behind a rewarded item: its draw calls' alpha pulses until the rewards screen removes the handler.
public class UIHandler_AlphaShine : UIControlHandler
{
	public float period = 1.5f;
	public float minAlpha = 0.4f;

	private List<UIControl_DrawCall> drawCalls;
	private float timer;

	public override bool Update()
	{
		if (drawCalls == null)
		{
			var container = owner as UIControl_Container;
			drawCalls = container != null ? container.FindControls<UIControl_DrawCall>() : new List<UIControl_DrawCall>();
		}

		timer += Time.deltaTime;
		float wave = 0.5f + 0.5f * Mathf.Cos(timer * 2f * Mathf.PI / period);
		float alpha = Mathf.Lerp(minAlpha, 1f, wave);
		for (int i = 0; i < drawCalls.Count; i++)
		{
			UIHandler_AlphaFadeIn.SetAlpha(drawCalls[i], alpha);
		}
		return true;
	}
}
