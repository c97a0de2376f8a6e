/*
 * Cycles the label's text through the added text functions, switching every secondsPerMessage
 * seconds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Priralin;

/// <summary>Status ticker of the Mafia Wars window: shows each added message in turn in its "news_text" label.</summary>
public class UIHandler_MafiaWarsNews : UIControlHandler
{
	public float secondsPerMessage = 4f;

	/// <summary>
	/// The functions are called each frame, so the shown text stays current.
	/// </summary>
	private List<Func<string>> textFuncs = new List<Func<string>>();
	private int index = 0;
	private float timer = 0f;

	public void AddTextFunc(Func<string> func)
	{
		if (func != null)
		{
			textFuncs.Add(func);
		}
	}

	public void ResetList()
	{
		textFuncs.Clear();
		index = 0;
		timer = 0f;
	}

	public override bool Update()
	{
		var container = owner as UIControl_Container;
		// The label is looked up every frame, and nothing is done until it exists.
		UIControl_Label label = container != null ? container.FindControl<UIControl_Label>("news_text", true) : null;
		if (label == null)
		{
			return true;
		}

		if (textFuncs.Count == 0)
		{
			label.text = string.Empty;
			return true;
		}

		timer += Time.deltaTime;
		if (timer >= secondsPerMessage)
		{
			timer = 0f;
			index++;
		}
		// Keeps the index in range after the list shrinks. With three functions, index 3 wraps to
		// 0.
		index %= textFuncs.Count;
		label.text = textFuncs[index]();
		return true;
	}
}
