using UnityEngine;
using Priralin;

/// <summary>
/// Shades, on the map draw call it is attached to, every map tile where units can't be deployed (one "deployableAreaTile"
/// diamond sprite per tile); after shownTime seconds the area fades out and leaves the map.
/// </summary>
public class UIControlHandler_DeployableArea : UIControlHandler
{
	public Color color = new Color(1f, 0f, 0f, 0.35f);
	public float shownTime = 2f;

	private const float fadeTime = 0.5f;

	private DEGameState gameState;
	private float timer;

	public UIControlHandler_DeployableArea(DEGameState gameState)
	{
		this.gameState = gameState;
		timer = shownTime;
	}

	public void Setup()
	{
		var drawCall = owner as UIControl_DrawCall;
		if (drawCall == null || gameState == null)
		{
			return;
		}

		drawCall.RemoveAll();
		for (int i = 0; i < Map.tilesPerRow * Map.tilesPerRow; i++)
		{
			Vector2 centre = Map.TileIndexToCentre(i);
			if (gameState.CanDeployUnitAt(centre))
			{
				continue;
			}

			UIControl_Sprite tile = UISystem.CreateControl<UIControl_Sprite>("deployableAreaTile");
			Vector2 ui = Map.MapToUI(centre);
			UIControlInfo info = tile.MakeInfoUnique();
			info.align = "top left";
			info.size = Map.tileWidthPixels + "," + Map.tileHeightPixels;
			info.offset = (ui.x - Map.tileWidthPixels / 2f) + "," + (ui.y - Map.tileHeightPixels / 2f);
			info.SetColor(color);
			drawCall.Add(tile, false);
		}
		drawCall.Realign();
		RenewTimer();
	}

	public void RenewTimer()
	{
		timer = shownTime;
		var drawCall = owner as UIControl_DrawCall;
		if (drawCall != null)
		{
			UIHandler_AlphaFadeIn.SetAlpha(drawCall, 1f);
		}
	}

	public override bool Update()
	{
		var drawCall = owner as UIControl_DrawCall;
		if (drawCall == null || drawCall.parent == null)
		{
			return true;
		}

		timer -= Time.deltaTime;
		UIHandler_AlphaFadeIn.SetAlpha(drawCall, Mathf.Clamp01(timer / fadeTime));
		if (timer <= 0f)
		{
			drawCall.RemoveFromTree();
		}
		return true;
	}
}
