/*
 * Draws a wall whose sprite depends on its level and on whether live walls stand in the north-west
 * and north-east cells. Update watches hitpoints, level and position. When one of them changes, it
 * rebuilds this wall's draw call and tells walls in the south-west and south-east cells to
 * recompute theirs, because this wall is their north neighbour. The cached sprite id is shared by
 * the lazy getter, draw-call creation and the refresh paths.
 */
using UnityEngine;
using System.Collections.Generic;
using Priralin;

public class RenderObject_Wall : RenderObject_Structure
{
	private string currentSpriteId;
	private Vector2 prevPos;
	private RenderObject_ProgressBar_Health healthBar;
	/// <summary>
	/// Starting at -1 means the first Update refreshes the sprite whenever the level is not -1.
	/// </summary>
	private float prevHitpoints = -1;
	private int prevLevel = -1;
	private readonly Vector2 northEastOffset = new Vector2 (1, 0);
	private readonly Vector2 northWestOffset = new Vector2 (0, -1);
	private readonly Vector2 southEastOffset = new Vector2 (-1, 0);
	private readonly Vector2 southWestOffset = new Vector2 (0, 1);
	/// <summary>
	/// This is a separate tracker that only throttles the plain base.Update call.
	/// </summary>
	private float _previousHitpoints = -1000;

	public RenderObject_Wall (DEObject_Wall obj) : base (obj)
	{
		// Only the health bar child is kept, and Update calls IsVisible on it every frame.
		RemoveFirst<RenderObject_ProgressBar_Upgrade>();
		RemoveFirst<RenderObject_TimeDisplay_Upgrade>();
		healthBar = GetFirstChild<RenderObject_ProgressBar_Health> ();
		if (healthBar == null) {
			DEDebug.LogError ("healthbar is null!");
		}
	}
	
	public override string GetSpriteIdForLevel ()
    {
        // The id is computed lazily and cached until a refresh or a failed draw-call creation
        // clears it.
        if (currentSpriteId == null)
        {
            currentSpriteId = ComputeSpriteId();
        }
        
        return currentSpriteId;
    }

    public string ComputeSpriteId()
    {
        bool NW;
        bool NE;

        DEObject_Wall wall;
        wall = deObject.world != null ? deObject.world.GetObjectAtPosition<DEObject_Wall> (deObject.position2D + northWestOffset) : null;
        // A neighbour with zero hitpoints counts as absent.
        NW = wall != null && wall.hitPoints > 0f;

        wall = deObject.world != null ? deObject.world.GetObjectAtPosition<DEObject_Wall> (deObject.position2D + northEastOffset) : null;
        NE = wall != null && wall.hitPoints > 0f;

        string s = null;
        
        // At level 3, live walls on both sides give "wall_NWE_L_3", and no live neighbours give
        // "wall_L_3".
        if (NE && NW)
        {
            s = "wall_NWE_L_";
        }
        else if (NE)
        {
            s = "wall_NE_L_";
        }
        else if (NW)
        {
            s = "wall_NW_L_";
        }
        else
        {
            s = "wall_L_";
        }
        
        s += deObject.level;
        
        return s;
    }

	public override UIControl_DrawCall CreateDrawCallControl ()
	{
		UIControl_DrawCall drawCall = base.CreateDrawCallControl ();

		// these values must be computed afterwards otherwise it gets stuck
		if (drawCall != null) {
			currentSpriteId = GetSpriteIdForLevel ();
		} else {
			// Clearing the cache makes the next request recompute the id.
			currentSpriteId = null;
		}

		return drawCall;
	}

	void UpdateWallSprite ()
	{
		currentSpriteId = ComputeSpriteId ();

		DestroyDrawCall ();
		// A wall at zero hitpoints keeps no draw call, so it shows nothing.
		if (deObject != null && deObject.hitPoints > 0f) {
			CreateDrawCall ();
		}
	}
	
	void UpdateWallSpritesAtPos (Vector2 pos)
	{
		List<DEObject_Wall> list = deObject.world.GetObjectsAtPosition<DEObject_Wall> (pos);
		for (int i = 0; list != null && i < list.Count; i++) {
			RenderObject_Wall wall = list [i].renderObject as RenderObject_Wall;
			// The caller refreshes its own sprite separately, so this wall is skipped here.
			if (wall != null && wall != this) {
				wall.UpdateWallSprite ();
			}
		}
	}
	
	public override void Update ()
	{
		// This fires when hitpoints cross zero in either direction or the level changes, for
		// example when hitpoints go from 5 to 0.
		if ((prevHitpoints <= 0 && deObject.hitPoints > 0) || ((prevHitpoints > 0 && deObject.hitPoints <= 0) || prevLevel != deObject.level)) {
			UpdateWallSprite ();
			UpdateWallSpritesAtPos (deObject.position2D + southWestOffset);
			UpdateWallSpritesAtPos (deObject.position2D + southEastOffset);
			prevHitpoints = deObject.hitPoints;
			prevLevel = deObject.level;
			base.Update ();
			
			// Walls do not revert to undamaged state, so if we are in that state, need to delete the draw call now
			if (deObject.hitPoints <= 0) {
				DestroyDrawCall ();
			}
		}

		if (_previousHitpoints != deObject.hitPoints || healthBar.IsVisible ()) {
			// Update when the healthbar is visible or HP has changed (just to avoid _some updates
			base.Update ();
			_previousHitpoints = deObject.hitPoints;
		}

		if (prevPos != deObject.position2D) {
			// The old neighbours lose this wall as their north neighbour and the new neighbours
			// gain it.
			UpdateWallSpritesAtPos (prevPos + southWestOffset);
			UpdateWallSpritesAtPos (prevPos + southEastOffset);
			UpdateWallSpritesAtPos (deObject.position2D + southWestOffset);
			UpdateWallSpritesAtPos (deObject.position2D + southEastOffset);
			UpdateWallSprite ();
			prevPos = deObject.position2D;
		}
	}
	
	public override UIControl_DrawCall CreateGhostedVersion (Vector2 direction)
	{
		//force a 1 in town
		int originalLevel = deObject.level;
		if (Game.currentScreenId == GameScreenId.Town_Home) {
			// On the home town screen the ghost always shows level 1, and the real level is
			// restored afterwards.
			deObject.level = 1;
		}
		UIControl_DrawCall drawCall = CreateDrawCallControl ();
		drawCall.FindControl<UIControl_Sprite> (true).MakeInfoUnique ().SetColor (new Color (1, 1, 1, 0.5f));
		// The ghost ignores neighbours and uses the plain level sprite.
		drawCall.FindControl<UIControl_Sprite> (true).info.spriteId = "wall_L_" + deObject.level;
		deObject.level = originalLevel;
		return drawCall;
	}
}
