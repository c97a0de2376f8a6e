/*
 * Fades every draw call under the owning control toward transparent over totalTime seconds, then
 * removes the owner from its parent and fires onRemoved. Update first idles for waitFrames calls.
 * It then collects the draw calls once from the owner container and starts the timer. Each later
 * call lowers their alpha caps until alpha reaches zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class UIHandler_FadeOutSubtreeAndDie : UIControlHandler
{
	/// <summary>
	/// Fade length in seconds; with 0.20, alpha is 0.5 after 0.10 s.
	/// </summary>
	public float totalTime = 0.20f;
	public int waitFrames = 0;
	public Action onRemoved;
	
	private List<UIControl_DrawCall> drawCalls;
	protected float timer;
	
	//empty constructor
   	public UIHandler_FadeOutSubtreeAndDie()
	{
	}
	
    public override bool Update ()
	{
		if (waitFrames > 0)
		{
			waitFrames--;
			return true;//Just in case this gets called before owner is set
		}
		else if (drawCalls == null)
		{
			var container = owner as UIControl_Container;
			if (container != null)
			{
				drawCalls = container.FindControls<UIControl_DrawCall>();
			}
			
			if (drawCalls.Count == 0)
			{
				Die();
				return false;
			}
			
			// The timer starts only after the draw calls are collected, so waiting frames do not
			// shorten the fade.
			timer = 0f;
		}
		
		if (drawCalls != null)
		{
			timer += Time.deltaTime;
			
			float alpha = 0f;
			if (timer < totalTime)
			{
				// Linear ramp from 1 down to 0; at timer 0.05 of 0.20, alpha is 0.75.
				alpha = 1f - (timer / totalTime);
			}
			else 
			{
				alpha = 0f;
			}
			
			for (int i = 0 ; i < drawCalls.Count; ++i)
			{
				var q = drawCalls[i];
				SetMaxAlpha(q,alpha);
			}
			
			if (alpha == 0)
			{
				Die();
			}
		}
		else
		{
			Die();
		}
		
		return true;
	}

		
	void Die()
	{
		// Removal and the callback happen only while the owner still has a parent.
		if (owner != null && owner.parent != null)
		{
			owner.parent.Remove (owner,true);
			
			if (onRemoved != null)
			{
				onRemoved();
			}
		}
	}
	
	void SetMaxAlpha(UIControl_DrawCall drawCall,float alpha)
	{
		if (drawCall.hasGameObject)
		{
			if (drawCall.uniqueMaterial != null)
			{
				var color = drawCall.uniqueMaterial.color;
				// Alpha is only ever lowered, so a draw call that is already more transparent
				// keeps its own alpha.
				if (color.a > alpha)
				{
					color.a = alpha;
				}
				drawCall.uniqueMaterial.color = color;
				
				//Special case needed due to shading modifier
				if (drawCall.id == "mafiaWarsFlameEffect")
				{
					var go = drawCall.GetGameObject();
					if (go != null)
					{
						go.GetComponent<Renderer>().material.color = color;
					}
				}
			}
		}
	}
}
