/*
 * Defines a single-use item that places one new hutch structure in the player's base when it is
 * used. `useOnGameState` returns a delegate. The delegate first checks that a mansion exists and
 * that the hutch count is below the mansion's hutch limit. It then scans a 50 by 50 grid for the
 * first position where a hutch can stand. On success the hutch gets a fresh id and is added at
 * level 0 with an upgrade started, and the camera moves to it. Every failure reports a user
 * message and returns false, except a null game state, which returns false silently.
 */
using UnityEngine;
using System;
using Priralin;

public class DEItem_ExtraBuilder : DEItem
{
    public override string itemTypeId { get { return "extra_builder"; } }
	public override DEItem.Rarity rarity { get { return DEItem.Rarity.Legendary; }}
    public override string iconPath { get { return "icon_builders@UI0Atlas"; }}

    public override bool isFullIcon { get { return false; }}
	public override string bottomText { get { return UIText.Get("extra"); } }
	public override string descriptionText { get { return UIText.Get("item_extra_builder_description");} }
    public override string customBackgroundSprite { get { return "item_background_legendary"; } }

    public override DECurrencyAmount sellPrice { get {
        return DECurrencyAmount.Create(DECurrencyType.Gold, 500); }}
    public override int level { get { return 1; }}

    public override bool canBeDrawn { get { return false; } }

    public override Func<DEGameState, DEObjectData, bool> useOnGameState
    {get {return delegate (DEGameState gameState, DEObjectData message)
        {
            // A null game state fails silently, with no user message or sound.
            if (gameState == null) return false;

            DEObject_Mansion mansion = gameState.RetrieveFirst<DEObject_Mansion>();
            
            // A missing mansion is reported the same way as a reached limit. Otherwise placement
            // is refused once the hutch count reaches the mansion's hutch limit.
            if (mansion == null || gameState.CountObjectsOfType<DEObject_Hutch>() >= mansion.MaxNumberOfObjects("hutch"))
            {
                UserMessages.ReportId("extra_building_co_max_reached"); 
                return false;
            }

            DEObject_Hutch candidate = new DEObject_Hutch();
            // The candidate is attached to the game state only while positions are probed, and is
            // detached again before `AddObject`.
            candidate.world = gameState;
            // Iterate through all cells to find the first available patch fitting for the object.
            for(int x = 0; x < 50; ++x) {
                for(int y = 0; y < 50; ++y) {
                    candidate.SetPosition(x, y, 0);
                    candidate.AlignToGrid();
                    if (candidate.CanExistAtCurrentPosition()) {
                        candidate.world = null;
                        candidate.id = gameState.NextFixedObjectId();
                        gameState.AddObject(candidate);
                        candidate.level = 0;
                        candidate.RestoreHitpoints();
                        candidate.StartUpgrading(-1);
                        candidate.SurroundWithConnectionsIfNecessary();

                        Map.zoom = Map.maxZoom;
                        // The camera centres on the loop coordinates, not on the position
                        // `AlignToGrid` may have adjusted.
                        Map.SetCameraWorldPos(new Vector2(x, y));
	                    AudioManager.Play("ui_structure_build");

                        return true;
                    }
                }
            }
            
            // Reached only when none of the 2,500 tried positions can hold the hutch.
            AudioManager.Play("ui_structure_cannot_place");
            UserMessages.ReportId("no_space_for_extra_building_co");
         
            return false;
        };}}
    /// <summary>
    /// Returns null rather than a list of ingredients.
    /// </summary>
    public override Priralin.ImmutableList<DEItem> ItemsToFormThis() {
        return null;
    }
}
