/*
 * Each frame, compares the purchase manager's busy state with the shader last applied. When they
 * differ, it switches every draw call under the owner between the black-and-white and the normal
 * transparent shader.
 */
using System.Collections.Generic;
using UnityEngine;
using Priralin;

/// <summary>Greys the owner out while an in-app purchase is in progress.</summary>
public class UIHandler_BlackAndWhiteOnIAP : UIControlHandler
{
	bool isBlackAndWhite;

	public override bool Update()
	{
		bool busy = GameInAppPurchaseManager.IsBusy();
		// Shaders are touched only when the busy state flips, not every frame.
		if (busy != isBlackAndWhite)
		{
			if (SetShaderRecursively(owner, busy ? "UITransparentBW" : "UITransparent"))
			{
				// The flag changes only if some draw call actually took the shader, so a tree
				// without game objects is tried again on the next frame.
				isBlackAndWhite = busy;
			}
		}
		return true;
	}

	public static bool SetShaderRecursively(UIControl control, string shaderName)
	{
		var container = control as UIControl_Container;
		if (container == null)
		{
			return false;
		}

		bool changed = false;
		List<UIControl_DrawCall> drawCalls = container.FindControls<UIControl_DrawCall>();
		for (int i = 0; i < drawCalls.Count; i++)
		{
			// The shader name is stored in the info even when no game object exists yet.
			drawCalls[i].MakeInfoUnique().forceShader = shaderName;
			if (drawCalls[i].hasGameObject)
			{
				drawCalls[i].ForceShader(shaderName);
				changed = true;
			}
		}
		return changed;
	}

	/// <summary>
	/// Gives every label under the control the colour and marks its draw call as changed so the new
	/// colour is drawn.
	/// </summary>
	public static void SetLabelColoursRecursively(UIControl control, Color color)
	{
		var container = control as UIControl_Container;
		if (container == null)
		{
			return;
		}

		List<UIControl_Label> labels = container.FindControls<UIControl_Label>();
		for (int i = 0; i < labels.Count; i++)
		{
			labels[i].MakeInfoUnique().SetColor(color);
			labels[i].DrawCallChanged();
		}
	}
}
