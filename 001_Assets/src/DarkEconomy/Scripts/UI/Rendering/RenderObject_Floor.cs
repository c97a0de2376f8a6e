/*
 * Draws a structure's floor sprite on the map tile layer, choosing the healthy or destroyed image
 * from the object's spreadsheet. Update watches hit points and level and, on any change, tears the
 * sprite down and rebuilds it, while Reposition only moves the existing control. The control's
 * offset is the object's UI position minus the atlas sprite's own offsets, and its sort order
 * comes from ComputeZOffset of the map position.
 */
using System;
using UnityEngine;
using Priralin;

public class RenderObject_Floor : RenderObject {

    protected UIControl_Sprite spriteControl;
    protected float previousHitpoints;
    protected Int32 previousLevel;
    protected UISprite uiSprite;
    /// <summary>
    /// Starts true so the first Update builds the sprite.
    /// </summary>
    bool needsRebuild = true;

    public RenderObject_Floor( DEObject_Structure o ) : base( o ) {
        
    }

    protected void CreateRender() {
        // Callers must destroy before creating; Update always runs DestroyRender first.
        if ( spriteControl != null ) {
            DEDebug.LogError( "Sprite already created." );
            return;
        }

        var atlas = Map.mapTiles.atlas;
        
        string userImageName = deObject.spreadsheet.floorHealthy;
        if( deObject.hitPoints <= 0f )
            userImageName = deObject.spreadsheet.floorDestroyed;

        // A null, empty or "-" name means the object has no floor image, so nothing is drawn.
        if ( userImageName == null || userImageName.Length <= 0 || userImageName == "-" )
            return;
        
        uiSprite = atlas.FindSprite( userImageName );
        if ( uiSprite == null ) {
            Debug.LogError( "Couldn't locate sprite " + userImageName + " in atlas " + atlas.texturePath );
            return;
        }

        
        // Create a new control
        spriteControl = UISystem.CreateControl<UIControl_Sprite>( "spriteTemplate" );
        if ( spriteControl == null ) {
            Debug.LogError( "Unable to create map tile control" );
            return;
        }
        spriteControl.MakeInfoUnique();

        spriteControl.info.spriteId = userImageName;
        spriteControl.info.size = uiSprite.originalWidth + "," + uiSprite.originalHeight;

        // Appends numbered companion sprites name_0, name_1 and so on until the atlas lacks the
        // next one; with name_0 and name_1 present, two are added and the loop stops at name_2.
        Int32 numSprites = 0;
        while ( true ){
            var uiSprite2 = atlas.FindSprite( userImageName + "_" + numSprites );
            if ( uiSprite2 == null )
                break;

            spriteControl.AddAlignedSprite( uiSprite2 );
            numSprites += 1;
        }

        RepositionControls();

        spriteControl.info.sortOrder = RenderObject.ComputeZOffset( deObject.position2D, 1f, 0f );

       Map.mapTiles.Add<UIControl_Sprite>( spriteControl );
        Map.mapTiles.ForceUpdateChildrenThisFrame();
    }

    void RepositionControls(){
        if ( spriteControl == null )
            return;
        Vector2 offset = Map.MapToUI( deObject.position2D );

        // Subtracts the sprite's atlas offsets so the image, not its corner, lands on the map
        // point; uiSprite is always set before spriteControl, so it is not null here.
        offset.x += -uiSprite.GetXOffset();
        offset.y += -uiSprite.GetYOffset();

        spriteControl.info.offset = offset.x + "," + offset.y;
        //to  deal with changes to UIDrawCall
        spriteControl.Reposition();
        //to fix lagging
        Map.mapTiles.ForceUpdateChildrenThisFrame();
    }

    protected void DestroyRender() {
        if ( spriteControl != null ) {
            spriteControl.RemoveFromTree();
            spriteControl = null;
            //to fix lagging
            Map.mapTiles.ForceUpdateChildrenThisFrame();
        }
    }

    public override void Shutdown() {
        base.Shutdown();
        DestroyRender();
    }

    public override void Reposition() {
        RepositionControls();
        base.Reposition();
    }

    public override void Update() {
        // Detect changes we need to respond to
        bool nowDestroyed = previousHitpoints > 0f && deObject.hitPoints <= 0f;
        bool nowRepaired = previousHitpoints <= 0f && deObject.hitPoints > 0f;
        bool changedLevel = previousLevel != deObject.level;

        // Do something our when one of these values change
        if ( nowDestroyed || nowRepaired || changedLevel )
            needsRebuild = true;

        // Do the update
        if ( needsRebuild ) {
            DestroyRender();
            CreateRender();

            // Cleared even when CreateRender returned early, so a missing sprite is tried again
            // only after another hit point or level change.
            needsRebuild = false;
        }

     

        previousHitpoints = deObject.hitPoints;
        previousLevel = deObject.level;
    }

}
