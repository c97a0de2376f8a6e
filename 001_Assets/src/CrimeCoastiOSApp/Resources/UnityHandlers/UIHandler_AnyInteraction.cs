using UnityEngine;
using Priralin;

/// <summary>Attached to UI panels: while the pointer is down on the owner, map and world input is blocked for this frame.</summary>
public class UIHandler_AnyInteraction : UIControlHandler
{
	public static bool check = false;

	public static void ResetState()
	{
		check = false;
	}

	public override bool Update()
	{
		if (owner == null || !owner.BranchVisible())
		{
			return true;
		}

		Rect rect = owner.ComputeScreenRect();
		for (int i = 0; i < Input.touchCount; i++)
		{
			Vector2 p = Input.touches[i].position;
			if (rect.Contains(new Vector2(p.x, Screen.height - p.y)))
			{
				check = true;
			}
		}
		if (Input.GetMouseButton(0) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0))
		{
			Vector3 m = Input.mousePosition;
			if (rect.Contains(new Vector2(m.x, Screen.height - m.y)))
			{
				check = true;
			}
		}
		return true;
	}
}
