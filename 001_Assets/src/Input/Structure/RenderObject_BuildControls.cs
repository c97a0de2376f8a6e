using UnityEngine;
using Priralin;

/// <summary>
/// The build (confirm) and cancel buttons under a structure being placed on the map.
/// They follow the structure while it is dragged and go away once it is built or cancelled.
/// </summary>
public class RenderObject_BuildControls : RenderObject
{
	private UIControl buildButton;
	private UIControl cancelButton;

	public RenderObject_BuildControls(DEObject_Structure obj) : base(obj)
	{
		buildButton = UIGroup_BuildPanel.CreateBuildButton(obj);
		cancelButton = UIGroup_BuildPanel.CreateCancelButton(obj);
		Game.uiSafeArea.Add(buildButton);
		Game.uiSafeArea.Add(cancelButton);
		Reposition();
	}

	public override void Update()
	{
		base.Update();

		if (!Input_StructureMovement.buildSelectedStructure ||
		    !Input_StructureMovement.GetMovingStructures().Contains(deObject as DEObject_Structure))
		{
			RenderObject owner = parent;
			Shutdown();
			if (owner != null)
			{
				owner.RemoveChild(this);
			}
			return;
		}

		Reposition();
	}

	public override void Reposition()
	{
		base.Reposition();

		Vector2 screenPos = Map.MapToScreen(deObject.position2D);
		screenPos.y += (deObject.outerBounds.size.y * Map.tileHeightPixels / 2.0f) * Map.zoom + 50.0f;
		PlaceButton(buildButton, screenPos + new Vector2(-60.0f, 0.0f));
		PlaceButton(cancelButton, screenPos + new Vector2(60.0f, 0.0f));
	}

	// The buttons are HUD controls (taps on the screen reach them there), centred on a screen position.
	private static void PlaceButton(UIControl button, Vector2 screenPos)
	{
		if (button != null)
		{
			Rect area = Game.uiSafeArea.ComputeScreenRect();
			button.MakeInfoUnique();
			button.info.offset = (screenPos.x - area.center.x) + "," + (screenPos.y - area.center.y);
			button.Realign();
		}
	}

	public override void Shutdown()
	{
		base.Shutdown();
		if (buildButton != null)
		{
			buildButton.RemoveFromTree();
			buildButton = null;
		}
		if (cancelButton != null)
		{
			cancelButton.RemoveFromTree();
			cancelButton = null;
		}
	}
}
