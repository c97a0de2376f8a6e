/*
 * Overlays a fill sprite on the parent's draw call to show how full a storage is, using a
 * percentage function supplied by the owner. Update rebuilds the sprite when it is missing, when
 * the object's level changes, or when the fill differs by more than 0.045 from the value used at
 * the last build. Recreate drops the sprite, so the next Update builds it again.
 */
using UnityEngine;
using Priralin;

public class RenderObject_Storage_Fill : RenderObject
{
	/// <summary>
	/// Expected to return a fraction from 0 to 1, which is scaled by 100 to pick a sprite.
	/// </summary>
	public delegate float PercentageFullFunc();
	private	PercentageFullFunc	percentageFullFunc;

	private float 			lastPercentageFull;
	private UIControl_Sprite fillSpriteControl = null;
	private int 			currentLevel = -1;

	public RenderObject_Storage_Fill(DEObject obj, PercentageFullFunc percentageFullFunc) : base(obj)
	{
		if(percentageFullFunc == null)
		{
			DEDebug.LogError("percentageFull is null");
		}

		this.percentageFullFunc = percentageFullFunc;
	}	

	// Create a Fill Sprite that is same height as the current percentage of the storage being full
	private void CreateFillSprites()
	{
		// Level 0 objects get no fill. These early returns leave fillSpriteControl null, so Update
		// retries the build on every frame.
		if (fillSpriteControl != null || deObject.level == 0 || parent == null) {
			return;
		}
		UIControl_DrawCall drawCall = parent.GetDrawCall();
		if (drawCall == null) {
			return;
		}
		UITextureAtlas atlas = drawCall.atlas;
		if (atlas == null)
		{
			DEDebug.LogWarning("Couldn't locate texture atlas");
			return;
		}
		
		fillSpriteControl = UISystem.CreateControl<UIControl_Sprite>("spriteTemplate");
		int percentageFull = (int)(percentageFullFunc() * 100.0f);

		string fillSpritePrefix = deObject.spreadsheet.GetString("fillSpritePrefix", null, true);
		if(fillSpritePrefix == null || fillSpritePrefix.Length <= 0)
		{
			DEDebug.LogError("Unable to locate sprite fill prefix for " + deObject.objectTypeId);
			return;
		}

		// Searches downward for the nearest sprite the atlas has. Example: at 0.67 full it tries
		// prefix+67, then prefix+66, and so on until one exists.
		for(int i = percentageFull; i >= 0; i--)
		{
			string fillSpriteId = fillSpritePrefix + i;
		
			UISprite fillSprite = atlas.FindSprite(fillSpriteId);
			if(fillSprite != null)
			{
				fillSpriteControl.MakeInfoUnique();
				fillSpriteControl.info.preserveSpriteDimensions = true;
				fillSpriteControl.info.spriteId = fillSprite.id;
				fillSpriteControl.info.zOffset = -1.0f;
				fillSpriteControl.info.offset = (-fillSprite.GetXOffset()) + "," + (-fillSprite.GetYOffset());
				break;
			}
		}

		drawCall.Add(fillSpriteControl);
		drawCall.Update();
	}

	private void DestroyFillSprites()
	{
		if (fillSpriteControl != null) 
		{
			fillSpriteControl.RemoveFromTree();
			fillSpriteControl = null;
		}
	}

	public override void Update()
	{
		// The fill sprite does not exist, it is a different level, or the percentage full has changed by our threshold (4.5%)
		// Destroy and recreate
		if (fillSpriteControl == null || currentLevel != deObject.level || Mathf.Abs(lastPercentageFull - percentageFullFunc()) > 0.045f)
		{
			DestroyFillSprites();
			CreateFillSprites();

			currentLevel = deObject.level;
			// Stores the value used for this build, so the 0.045 threshold is measured from the
			// last rebuild and small per-frame changes add up until they cross it.
			lastPercentageFull = percentageFullFunc();
		}
	}

	//=============================================================================
	/// <summary>
	/// Recreate this RenderObject
	/// </summary>
	public override void Recreate()
	{
		base.Recreate();	// does child recreations

		DestroyFillSprites();
	}
}
