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
			drawCalls = new List<UIControl_DrawCall>();
			if (owner is UIControl_DrawCall)
			{
				drawCalls.Add(owner as UIControl_DrawCall);
			}
			var container = owner as UIControl_Container;
			if (container != null)
			{
				List<UIControl_DrawCall> children = container.FindControls<UIControl_DrawCall>();
				for (int i = 0; children != null && i < children.Count; i++)
				{
					if (!drawCalls.Contains(children[i]))
					{
						drawCalls.Add(children[i]);
					}
				}
			}
			timer = 0f;
		}

		timer += Time.deltaTime;
		float alpha = 1f - Mathf.Clamp01(timer / totalTime);
		for (int i = 0; i < drawCalls.Count; i++)
		{
			UIHandler_AlphaFadeIn.SetAlpha(drawCalls[i], alpha);
		}
		return alpha > 0f;
	}
}
