/*
 * Runs an optional callback from Unity's OnPostRender, after its camera finishes rendering.
 */
using UnityEngine;
using System;

public class ThumbnailCamera : MonoBehaviour
{
    public Action postRenderAction;

	void OnPostRender()
	{
		if (postRenderAction != null) postRenderAction();
	}
}
