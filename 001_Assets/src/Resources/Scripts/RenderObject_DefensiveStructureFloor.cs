/*
 * Draws the floor under a defensive structure as two map draw calls, frontDC and backDC, whose
 * sprites come from the map tile atlas. frontDC also carries a hatch sprite and a status light
 * sprite. Update watches hit points and level and rebuilds both draw calls when the structure is
 * destroyed, rebuilt or changes level. It then matches the hatch and light to the owning
 * RenderObject_DefensiveStructure's state and forces a black-and-white shader while the structure
 * is off the network. The draw calls are not kept under Map.mapRoot: they are attached only long
 * enough to align and update, then detached.
 */
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class RenderObject_DefensiveStructureFloor : RenderObject
{
    private UIControl_DrawCall frontDC;
    private UIControl_DrawCall backDC;

    private UIControl_Sprite hatchControl;
    private UIControl_Sprite lightControl;

    /// <summary>
    /// Values from the previous Update, used to detect a destroy, a rebuild or a level change.
    /// </summary>
    protected float previousHitpoints;
    protected int previousLevel;

    /// <summary>
    /// Starts true so the first Update builds the draw calls.
    /// </summary>
    private bool needsRebuild = true;
    /// <summary>
    /// Whether the BW shader is currently forced. CreateDrawCall resets it to false so newly made
    /// draw calls get re-evaluated.
    /// </summary>
    private bool bwStatus = false;

    /// <summary>
    /// The structure's main render object, picked up in Update once deObject.renderObject is set.
    /// </summary>
    private RenderObject_DefensiveStructure defSprite = null;

    public RenderObject_DefensiveStructureFloor ( DEObject_Structure o )
        : base( o )
    {
    }

    /// <summary>
    /// Builds nothing for a destroyed structure and logs an error instead of building twice. The
    /// hatch and light are set before Reposition. Both calls are briefly added to Map.mapRoot so
    /// Update runs with a parent, then removed again.
    /// </summary>
    protected void CreateRender ()
    {
        if ( deObject.hitPoints <= 0 )
        {
            return;
        }


        if ( frontDC != null || backDC != null )
        {
            DEDebug.LogError( "Draw calls already created?" );
            return;
        }
        frontDC = CreateDrawCall( "ds_floor_back" );
        backDC = CreateDrawCall( "ds_floor_front" );


        hatchControl = UISystem.CreateControl<UIControl_Sprite>( "spriteTemplate" );
        hatchControl.MakeInfoUnique().id = "hatch";
        frontDC.Add<UIControl_Sprite>( hatchControl );
        lightControl = UISystem.CreateControl<UIControl_Sprite>( "spriteTemplate" );
        lightControl.MakeInfoUnique().id = "light";
        frontDC.Add<UIControl_Sprite>( lightControl );

        UpdateHatch();
        UpdateLight();

        Reposition();
        Map.mapRoot.Add( frontDC, true );
        Map.mapRoot.Add( backDC, true );

        frontDC.Update();
        backDC.Update();

        Map.mapRoot.Remove( frontDC );
        Map.mapRoot.Remove( backDC );


    }


    /// <summary>
    /// Uses the closed hatch sprite while the owner is Closed or Open. The open sprite is used
    /// during Drill, Closing and QuickDeploy, or when there is no owner yet. Nothing is rebuilt
    /// unless the sprite id changes, and the atlas is expected to contain the name.
    /// </summary>
    private void UpdateHatch ()
    {
        string hatchName = "hatch_a_open";
        if ( this.defSprite != null && ( this.defSprite.state == RenderObject_DefensiveStructure.State.Closed
            || this.defSprite.state == RenderObject_DefensiveStructure.State.Open) )
        {
            hatchName = "hatch_a_closed";
        }
        if ( this.hatchControl.info.spriteId != hatchName )
        {
            UITextureAtlas atlas = frontDC.atlas;
            UISprite atlasSprite = atlas.FindSprite( hatchName );

            this.hatchControl.info.align = "top left";
            this.hatchControl.info.preserveSpriteDimensions = true;
            this.hatchControl.info.offset = ( -atlasSprite.GetXOffset() ) + "," + ( -atlasSprite.GetYOffset() );



            this.hatchControl.info.spriteId = atlasSprite.id;
            this.hatchControl.RemoveFromTree();
            this.frontDC.Add<UIControl_Sprite>( this.hatchControl );
            // The parent is set to Map.mapRoot only for Realign and Update, then cleared so the
            // draw call stays out of the tree.
            this.frontDC.parent = Map.mapRoot;
            this.frontDC.Realign();
            this.frontDC.Update();
            this.frontDC.parent = null;
        }
    }

    /// <summary>
    /// Picks blue when the owner is Closed, red when it is Open, and orange in every other state or
    /// when there is no owner.
    /// </summary>
    private void UpdateLight ()
    {
        string lightName = "light_orange_on";
        if ( this.defSprite != null && this.defSprite.state == RenderObject_DefensiveStructure.State.Closed )
        {
            lightName = "light_blue_on";
        }
        if ( this.defSprite != null && this.defSprite.state == RenderObject_DefensiveStructure.State.Open )
        {
            lightName = "light_red_on";
        }
        if ( this.lightControl.info.spriteId != lightName )
        {
            UITextureAtlas atlas = this.frontDC.atlas;
            UISprite atlasSprite = atlas.FindSprite( lightName );

            this.lightControl.info.align = "top left";
            this.lightControl.info.preserveSpriteDimensions = true;
            this.lightControl.info.offset = ( -atlasSprite.GetXOffset() ) + "," + ( -atlasSprite.GetYOffset() );



            this.lightControl.info.spriteId = atlasSprite.id;
            this.lightControl.RemoveFromTree();
            this.frontDC.Add<UIControl_Sprite>( this.lightControl );
            this.frontDC.parent = Map.mapRoot;
            this.frontDC.Realign();
            this.frontDC.Update();
            this.frontDC.parent = null;
        }


    }

    /// <summary>
    /// Builds one draw call holding a single sprite at its original atlas size. The sprite is
    /// offset by the negated atlas offsets so it lines up with the top-left corner.
    /// </summary>
    private UIControl_DrawCall CreateDrawCall ( string spriteId )
    {
        UIControl_DrawCall resultDC = UISystem.CreateControl<UIControl_DrawCall>( "mapDrawCall" );
        resultDC.MakeInfoUnique();
        resultDC.info.size = "1,1";
        resultDC.info.align = "top left";
        UITextureAtlas atlas = Map.mapTiles.atlas;
        UISprite atlasSprite = atlas.FindSprite( spriteId );
        UIControl_Sprite sprite = UISystem.CreateControl<UIControl_Sprite>( "spriteTemplate" );
        sprite.MakeInfoUnique();
        sprite.info.spriteId = atlasSprite.id;
        sprite.info.size = atlasSprite.originalWidth + "," + atlasSprite.originalHeight;

        sprite.info.align = "top left";
        sprite.info.offset = ( -atlasSprite.GetXOffset() ) + ", " + (( -atlasSprite.GetYOffset() ));
        resultDC.Add( sprite );

        bwStatus = false;
        return resultDC;
    }

    protected void DestroyRender ()
    {
        // Only frontDC is tested because CreateRender always creates both calls together.
        if ( frontDC != null )
        {
            frontDC.OnRemove();
            backDC.OnRemove();
            frontDC = null;
            backDC = null;
            bwStatus = false;
        }
    }

    public override void Shutdown ()
    {
        base.Shutdown();
        DestroyRender(); ;
    }

    /// <summary>
    /// Both draw calls share the same UI position. Their zOffset comes from one ComputeZOffset
    /// value, with frontDC 0.01 above it and backDC 0.01 below.
    /// </summary>
    public override void Reposition ()
    {
        Vector2 uiPos = Map.MapToUI( deObject.position2D );
        frontDC.MakeInfoUnique().offset = ( uiPos.x ) + "," + ( uiPos.y );
        frontDC.position = uiPos;
        frontDC.info.zOffset = ComputeZOffset( deObject.position2D, 173.018f, -973.02f ) + 0.01f;
        backDC.MakeInfoUnique().offset = ( uiPos.x ) + "," + ( uiPos.y );
        backDC.position = uiPos;
        backDC.info.zOffset = ComputeZOffset( deObject.position2D, 173.018f, -973.02f ) - 0.01f;
        base.Reposition();
    }

    public override void ApplyTintColor ( Color tintColor )
    {
        if ( frontDC != null && backDC != null )
        {
            frontDC.uniqueMaterial.color = tintColor;
            backDC.uniqueMaterial.color = tintColor;
        }
    }

    /// <summary>
    /// The rebuild flags work like this. Hit points going from 50 to 0 set wasDestroyed, so the
    /// render is destroyed and CreateRender returns early, leaving both draw calls null. Going from
    /// 0 back above 0, or any level change, rebuilds both draw calls.
    /// </summary>
    public override void Update ()
    {
        if ( this.defSprite == null && deObject.renderObject != null )
        {
            this.defSprite = deObject.renderObject as RenderObject_DefensiveStructure;
        }
        bool wasDestroyed = previousHitpoints > 0 && deObject.hitPoints <= 0;
        bool wasRebuilt = previousHitpoints <= 0 && deObject.hitPoints > 0;
        bool levelChanged = previousLevel != deObject.level;
        if ( wasDestroyed || wasRebuilt || levelChanged )
        {
            needsRebuild = true;
        }


        if ( needsRebuild == true )
        {
            DestroyRender();
            CreateRender();
            needsRebuild = false;
        }
        previousHitpoints = deObject.hitPoints;
        previousLevel = deObject.level;


        // The hatch and light are only touched when frontDC exists, since destroyed structures
        // have no floor draw calls.
        UpdateBWShader();
        if ( this.frontDC != null )
        {
            this.UpdateHatch();
            this.UpdateLight();
        }
  

        if ( this.frontDC != null )
        {
            this.frontDC.UpdateGameObjectPosition();
        }
        if ( this.backDC != null )
        {
            this.backDC.UpdateGameObjectPosition();
        }
    }

    /// <summary>
    /// Turns black-and-white while the structure is not connected to the network. The shader is
    /// only switched when the wanted state differs from bwStatus.
    /// </summary>
    private void UpdateBWShader ()
    {
        if ( this.frontDC == null || this.backDC == null )
        {
            return;
        }

        bool shouldBeBW = false;

        if ( ( deObject as DEObject_Structure ).IsConnectedToNetwork() == false )
        {
            shouldBeBW = true;
        }


        if ( bwStatus == shouldBeBW )
        {
            return;
        }

        if ( shouldBeBW )
        {
            this.frontDC.ForceShader( "UITransparentBW" );
            this.backDC.ForceShader( "UITransparentBW" );
        }
        else
        {
            this.frontDC.ForceShader( "UITransparent" );
            this.backDC.ForceShader( "UITransparent" );
        }


        bwStatus = shouldBeBW;

    }
}
