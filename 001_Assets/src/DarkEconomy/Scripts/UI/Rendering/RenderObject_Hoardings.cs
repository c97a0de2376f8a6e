/*
 * Surrounds an upgrading structure with a ring of hoarding sprites, one draw call per point on the
 * edge of its outer bounds. Update creates the ring when upgrading is under way on a living
 * structure and removes it when upgrading ends or hit points reach zero. Reposition and Shutdown
 * both discard the ring; after a Reposition the next Update builds it again at the new place if
 * the upgrade is still running. Tint changes are pushed to each hoarding's sprite as well as the
 * base render.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class RenderObject_Hoardings : RenderObject {

    /// <summary>
    /// Null means no hoardings exist; creation, destruction and tinting all key off this.
    /// </summary>
    List<UIControl_DrawCall> hoardingDrawCalls;

    public RenderObject_Hoardings( DEObject obj ) : base( obj ) {
    }

    #region Rendering

    protected void CreateHoardings() {
        if ( hoardingDrawCalls != null ) {
            DEDebug.LogError( "Already created" );
            return;
        }

        hoardingDrawCalls = new List<UIControl_DrawCall>();

        var structure = deObject as DEObject_Structure;
        // Both loops include size, so a 3 by 2 bounds visits a 4 by 3 grid of points, and only the
        // 10 on the border get a hoarding.
        for( var x=0; x <= structure.outerBounds.size.x; x++ ) {
            for( var y=0; y <= structure.outerBounds.size.y; y++ ) {
                if ( x == 0 || x == structure.outerBounds.size.x || y == 0 || y == structure.outerBounds.size.y ) {
                    var pos = structure.outerBounds.topLeft + new Vector2( x, y );

                    // Points on the x edges become NS and points on the y edges become WE; the
                    // corner checks below then override all four corners.
                    var spriteName = "hoarding_corner_CW";
                    if( x == 0 || x == structure.outerBounds.size.x ) {
                        if ( y != 0 && y != structure.outerBounds.size.y )
                            spriteName = "hoarding_NS";
                    }
                    if( y == 0 || y == structure.outerBounds.size.y ) {
                        if ( x != 0 && x != structure.outerBounds.size.x )
                        spriteName = "hoarding_WE";
                    }
                    

                    // Exceptions to the rule
                    if ( x == 0 && y == 0 ) {
                        spriteName = "hoarding_corner_CE";
                        // Only this corner is shifted half a tile along both axes.
                        pos += new Vector2(0.5f, 0.5f);
                    }
                    if ( x == structure.outerBounds.size.x && y == structure.outerBounds.size.y )
                        spriteName = "hoarding_corner_CW";
                    if ( x == 0 && y == structure.outerBounds.size.y )
                        spriteName = "hoarding_corner_CN";
                    if ( x == structure.outerBounds.size.x && y == 0 )
                        spriteName = "hoarding_corner_CS";

                    var hoardingDrawCall = CreateHoarding( spriteName, pos );
                    if ( hoardingDrawCall != null ) {
                        hoardingDrawCall.MakeInfoUnique().id = spriteName;  // We'll use this later to find hoardings
                        hoardingDrawCalls.Add( hoardingDrawCall );
                    }
                }
            }  
        }
    }

    UIControl_DrawCall CreateHoarding( string spriteName, Vector2 mapPosition ){

        // Returns null when the atlas or sprite is missing; the caller then skips that position
        // and keeps going.
        var atlas = UISystem.GetTextureAtlas("buildings2Atlas");
        if ( atlas == null ) {
            DEDebug.LogError( "Unable to find atlas." );
            return null;
        }

        // Find sprite in atlas
        var sprite = atlas.FindSprite( spriteName );
        if ( sprite == null ) {
            DEDebug.LogError( "Couldn't locate sprite " + spriteName + " in atlas " + atlas.textureResourcePath );
            return null;
        }

        // Create drawcall
        var drawCall = UISystem.CreateControl<UIControl_DrawCall>("sprite_drawcall");
        drawCall.info.atlasId = "buildings2Atlas";
        drawCall.info.materialPath = "Atlases/buildings2Material";      // should match atlas texture path

        drawCall.FindControl<UIControl_Sprite>( true ).MakeInfoUnique();
        drawCall.FindControl<UIControl_Sprite>( true ).info.spriteId = sprite.id;
        drawCall.FindControl<UIControl_Sprite>( true ).info.size = sprite.originalWidth + "," + sprite.originalHeight;
        Vector2 spriteOffset = new Vector2( sprite.GetXOffset(), sprite.GetYOffset() );
        // The sprite's atlas offsets are subtracted so the image sits on the map point rather than
        // at its corner.
        Vector2 offset = Map.MapToUI(mapPosition) - spriteOffset;
        drawCall.FindControl<UIControl_Sprite>( true ).info.offset = offset.x + "," + offset.y;

        drawCall.MakeInfoUnique();
        // Sorts by map position like other render objects, then shifted by 0.25 from that value.
        drawCall.info.zOffset = RenderObject.ComputeZOffset( mapPosition, 173.018f, -973.02f ) - 0.25f;
        
        // Add to map
        Map.mapRoot.Add( drawCall );    // map.mapRoot is in world space, looses it, when pos is set

        return drawCall;
    }

    void DestroyHoardings() {
        if( hoardingDrawCalls != null ) {

            for( Int32 i = 0; i < hoardingDrawCalls.Count; i++ ) {
                hoardingDrawCalls[i].RemoveFromTree();
                hoardingDrawCalls[i] = null;    // (nulling here might be a waste of CPU time?, as there's nothing here to cascade anyway. )
            }
            hoardingDrawCalls = null;
        }
    }

    #endregion Rendering

    #region Update and shutdown

    public override void Update() {
        base.Update();

        var mf = deObject as DEObject_Structure;
        if( mf != null ) {
            // Created only when hoardingDrawCalls is null, so once per upgrade, and never for a
            // structure with no hit points left.
            if ( mf.upgrading && mf.hitPoints > 0f && hoardingDrawCalls == null )
                CreateHoardings();
            else if ( !mf.upgrading || mf.hitPoints <= 0f ) {
                if ( hoardingDrawCalls != null )
                    DestroyHoardings();
            }
        }
    }

    public override void Shutdown() {
        base.Shutdown();
        DestroyHoardings();
    }

   public override void ApplyTintColor( Color tintColor ) {
        base.ApplyTintColor( tintColor );

        // The null check lets tinting run while no ring exists.
        for( Int32 i=0; hoardingDrawCalls != null && i < hoardingDrawCalls.Count; i++ )
            ApplyTintColorTo( hoardingDrawCalls[i].FindControl<UIControl_Sprite>(true), tintColor );
    }

    void ApplyTintColorTo( UIControl_Sprite s, Color tintColor ) {
        if ( s != null ) {
            // Skips unchanged colours, so the sprite info is made unique and the draw call rebuilt
            // only on a real change.
            if ( s.info.GetColor() != tintColor ) {
                s.MakeInfoUnique();
                s.info.SetColor( tintColor );
                s.DrawCallChanged();
            }
        }
    }

    public override void Reposition() {
        // The ring is only dropped here; Update rebuilds it at the new position on the next frame
        // if still upgrading.
        DestroyHoardings();
        base.Reposition();
    }

    #endregion Update and shutdown
}
