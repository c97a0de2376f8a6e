/*
 * Draws four arrows on the map around the selected structure, or around the combined bounds of all
 * selected or moving structures. Update creates the arrow draw call and lays it out while no
 * full-screen UI is open, and destroys it otherwise. For structures that allow building multiples,
 * each arrow switches to a build-more sprite, and a ghosted decoy copy goes on the neighbouring
 * tile when that tile could hold another one. Shutdown removes the four decoys before the arrows.
 */
using System;
using UnityEngine;
using Priralin;

public class RenderObject_SelectionArrows : RenderObject {

    protected UIControl_DrawCall drawCall;
    /// <summary>
    /// (-1,-1) forces the first UpdatePosition to lay out, and DestroyDrawCall resets it for the
    /// same reason.
    /// </summary>
    Vector2 lastPosition = Vector2.one * -1f;

    public RenderObject_SelectionArrows( DEObject obj ) : base( obj ) {
    }

    protected void CreateDrawCall() {
        if ( drawCall == null ) {
            drawCall = UISystem.CreateControl<UIControl_DrawCall>( "selectionArrows" );
            if ( drawCall != null && Map.mapRoot != null ) {
                Map.mapRoot.Add<UIControl_DrawCall>( drawCall );
                // Each arrow sprite gets its own info before its size is set to 130 by 90; layout
                // only happens once the draw call is attached to the map root.
                drawCall.FindControl<UIControl_Sprite>("ne", true).MakeInfoUnique().size = 130 + "," + 90;
                drawCall.FindControl<UIControl_Sprite>("nw", true).MakeInfoUnique().size = 130 + "," + 90;
                drawCall.FindControl<UIControl_Sprite>("se", true).MakeInfoUnique().size = 130 + "," + 90;
                drawCall.FindControl<UIControl_Sprite>("sw", true).MakeInfoUnique().size = 130 + "," + 90;
                UpdatePosition();
            }
        }
    }

    private void DestroyDrawCall() {
        if ( drawCall != null ) {
            drawCall.RemoveFromTree();
            drawCall = null;
            lastPosition = Vector2.one * -1f;
        }
    }

    private void SetPos( String arrowId, Vector2 worldPos ) {
        Vector2 pos = Map.MapToUI( worldPos );
        // Half the 130 arrow width, which centres the sprite horizontally on the point.
        pos.x -= 65f;
        drawCall.FindControl<UIControl_Sprite>( arrowId, true ).info.offset = pos.x + "," + pos.y;
    }

    public void UpdatePosition() {
        // Recomputes only when the object has moved since the last layout.
        if ( drawCall != null && lastPosition != deObject.position2D ) {
            drawCall.info.zOffset = -1001f; // just under everything

            // Work out center point for selected structu
            FShape_Rect r = FShape_Rect.CreateBoundingRect( deObject.shape );

            var structures = Input_StructureMovement.GetSelectedOrMovingStructures();
            for( Int32 i = 0; i < structures.Count; i++ ) {
                var selectedStructureShape = structures[i].shape as FShape_Rect;
                if ( selectedStructureShape != null )
                    r.GrowToFit( selectedStructureShape );
                else
                    DEDebug.LogWarning( "Shape is not a rect." );
            }

            // Compute extent from bounds
            float xExtent = r.size.x / 2f + 0.5f;
            float yExtent = r.size.y / 2f + 0.5f;

            //special treat for the noob ingame lack of arrows
            Vector2 pos = r.centre;
            pos += new Vector2( 0.5f, -0.5f );

            // Position
            SetPos( "ne", pos + new Vector2( xExtent, 0 ) );
            SetPos( "nw", pos + new Vector2( 0, -yExtent ) );
            SetPos( "se", pos + new Vector2( 0, yExtent ) );
            SetPos( "sw", pos + new Vector2( -xExtent, 0 ) );

            UpdateArrowColoursIfNecessary();

            drawCall.Realign();
            lastPosition = deObject.position2D;
        }
    }

    private void UpdateArrowColoursIfNecessary() {
        if ( deObject is DEObject_Structure && ( deObject as DEObject_Structure ).allowBuildMultiple == true ) {
            // nw and ne share the ne sprites and se and sw share the se sprites; each arrow tests
            // the road direction vector on its own side.
            UpdateArrowColoursIfNecessary( DEObject_Road.vUp, "nw", "selection_buildmore_arrow_ne", "selection_arrow_ne" );
            UpdateArrowColoursIfNecessary( DEObject_Road.vRight, "ne", "selection_buildmore_arrow_ne", "selection_arrow_ne" );
            UpdateArrowColoursIfNecessary( DEObject_Road.vDown, "se", "selection_buildmore_arrow_se", "selection_arrow_se" );
            UpdateArrowColoursIfNecessary( DEObject_Road.vLeft, "sw", "selection_buildmore_arrow_se", "selection_arrow_se" );
        }
    }

    private void RemoveDecoy( String decoyId ) {
        var decoy = Map.mapRoot.FindControl<UIControl_DrawCall>( decoyId, true );
        if ( decoy != null )
            decoy.RemoveFromTree();
    }

    private void UpdateArrowColoursIfNecessary( Vector2 offset, String controlId, String movableSpriteId, String notMovableSpriteId ) {
        // Ids come out as decoyne, decoynw, decoyse and decoysw, the four names Shutdown removes.
        String decoyId = "decoy" + controlId;

        // Remove previous decoy
        RemoveDecoy( decoyId );

        // Change sprite to movable variant (if necessary)
        if ( deObject is DEObject_Structure 
            && ( deObject as DEObject_Structure ).CanExistAtCurrentPosition() 
            && Map.IsWithinBuildableBounds( deObject.position2D + offset )
            && deObject.world.GetObjectsAtPosition<DEObject_Structure>( deObject.position2D + offset, 1f ) == null                    // World is checking the objects at an area rather than the contained corners of an object.
            && Input_StructureMovement.GetSelectedOrMovingStructures().Count == 1
            && (Game.currentScreen as GameScreen_Town_Editor).CanBuildMoreOf( Input_StructureMovement.GetSelectedOrMovingStructures()[0] ) ) {

            // Update arrow
            drawCall.FindControl<UIControl_Sprite>( controlId, true ).info.spriteId = movableSpriteId;

            // Create decoy
            if ( deObject.renderObject != null ) {
                var decoyDrawCall = deObject.renderObject.CreateGhostedVersion( offset );
                decoyDrawCall.info.id = decoyId;
                Vector2 position = Map.MapToUI(deObject.position2D + offset);
                decoyDrawCall.info.offset = position.x + "," + position.y;
                decoyDrawCall.SetPositionFromInfo( decoyDrawCall.info );
                // The decoy sits at -1002, one below the arrows at -1001.
                decoyDrawCall.info.zOffset = -1002f;
                Map.mapRoot.Add( decoyDrawCall );

                // Hack - create the game object early, so we can force the draw call early. Otherwise in will
                // be called before the palette has been set, and will use the base palette, not the user one
                var g = decoyDrawCall.GetGameObject();
                decoyDrawCall.ForceShader( "UITransparent+2" );
            }


        }
        // Else, use non-movable arrow
        else {
            drawCall.FindControl<UIControl_Sprite>( controlId, true ).info.spriteId = notMovableSpriteId;
        }

        // Marks the draw call changed so the new sprite ids take effect.
        drawCall.DrawCallChanged();
    }

    #region Update and shutdown

    public override void Shutdown() {
        RemoveDecoy("decoyse");
        RemoveDecoy("decoyne");
        RemoveDecoy("decoysw");
        RemoveDecoy("decoynw");

        DestroyDrawCall();
        base.Shutdown();
    }
   
    public override void Update() {
        base.Update();

        // Full-screen UI hides the arrows by destroying them; once it closes they are recreated
        // and laid out again.
        if ( !UIGroupState.fullScreenUIOpen ) {
            CreateDrawCall();
            UpdatePosition();
        } else
            DestroyDrawCall();


    }

    public override void Reposition() {
        UpdatePosition();
        base.Reposition();
    }

    #endregion Update and shutdown
}
