using System;
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class RenderObject_ProgressBar : RenderObject {

    public static bool enabled = true;
    /// <summary>
    /// Shared by every instance; hidden bars are deactivated and kept here rather than destroyed.
    /// </summary>
    static Stack<UIControl_DrawCall> barsPool = new Stack<UIControl_DrawCall>();
    protected UIControl_DrawCall bar;

    const Int32 subdivisions = 50;
    static List<Mesh> progressBarLevels = new List<Mesh>();
    float currentValue = -1f;

    protected RenderObject_ProgressBar( DEObject obj ) : base( obj ) {
    }

    public bool IsVisible() {
        return bar != null;
    }

    protected void CreateBar() {
        if ( bar != null )
            return;

        // Grab from stack if available
        bar = barsPool.Count > 0 ? barsPool.Pop() : null;

        // Create a brand new one (if necessary)
        if ( bar == null ) {
            bar = CreateBarDrawCall();
            Map.mapRoot.Add( bar );

            // Update the system, so the object will be ready to display
            bar.Update();

            // Remove immediately (we only created it to generate the progress bars
            Map.mapRoot.Remove( bar, false );

            // Reset current values
            currentValue = -1f;

        // Adjust pos, reusing old data
        } else { 
            bar.GetGameObject().SetActive( true );
            // A pooled bar still shows the previous owner's mesh, so -1 forces the next
            // SetProgress to assign a fresh one.
            currentValue = -1f;
            //does this fix the floating bar problem?
            bar.GetGameObject().transform.parent = Map.mapRoot.GetGameObject().transform;
            UpdatePosition();
        }
    }

    protected void DestroyBar() {
        if ( bar != null ) {
            bar.GetGameObject().SetActive( false );

            // Stash it for later reuse
            barsPool.Push( bar );
            bar = null;
        }
    }

    private UIControl_DrawCall CreateBarDrawCall() {
        var control = UISystem.CreateControl<UIControl_DrawCall>( "progressBarDrawCall" );
        control.MakeInfoUnique();
        control.info.size = "7%sl, 1.8%sl";
        //hopefully "fix" progress bars
        control.info.zOffset = -995f;
        return control;
    }

    protected void SetProgress( float progress, bool hideWhenFull ) {

        progress = Mathf.Clamp01( progress );

        // Coarse check before we redraw
        if ( Mathf.Abs( currentValue - progress ) > 0.015f ) {

            // Update mesh
            bar.GetGameObject().GetComponent<MeshFilter>().sharedMesh = GetMeshForProgress( progress );

            currentValue = progress;
        }
    }

    Mesh GetMeshForProgress( float progress ) {
        // Cache the sub-divisions of the bar
        while( progressBarLevels.Count < subdivisions + 1 )
            progressBarLevels.Add( null );
        progress = DEMath.Clamp01( progress );
        // Maps progress 0..1 onto a cache slot 0..50, which is why the list holds subdivisions + 1
        // entries; for example 0.37 gives 18.5, truncated to slot 18, and 1.0 gives slot 50.
        var index = (Int32) ( 100f * progress / 2f );
        if ( progressBarLevels[index] != null )
            return progressBarLevels[index];

        var drawCall = CreateBarDrawCall();
        var progressBarInner = drawCall.FindControl<UIControl_Sprite>( "progressBar_inner", true );
       
        SetProgressBarProgress( progress, progressBarInner );

        // World space, since where adding it to the root
        Map.mapRoot.Add( drawCall );

        // Update the system, so the game object will be ready to display
        drawCall.Update();

        var m = drawCall.GetGameObject().GetComponent<MeshFilter>().sharedMesh;
        // Meshes are cached statically and assigned as shared meshes, so all bars at the same
        // level share one mesh.
        progressBarLevels[index] = m;

        // Remove immediately (we only created it to generate the progress bars
        drawCall.parent.Remove( drawCall, false );
        drawCall.GetGameObject().SetActive( false );

        return m;
    }

    public static void SetProgressBarProgress( Single progress, UIControl_Container sprite ) {
        progress = Mathf.Clamp01( progress );

        // Percentages rely on same
        sprite.MakeInfoUnique();
        // The fill never shrinks below 17.5% of the width: progress 0 gives "17.5%", 0.5 gives
        // "58.75%" and 1 gives "100%".
        sprite.info.width = ( 0.175f + 0.825f * progress ) * 100f + "%";
        sprite.Redimension();
        sprite.DrawCallChanged();
    }

    public static void SetProgressBarColor( UIControl_Sprite sprite, Color c ) {
        sprite.MakeInfoUnique().SetColor( c );
        sprite.DrawCallChanged();
    }

    #region Update and shutdown

    public override void Shutdown() {
        base.Shutdown();
        DestroyBar();
    }

    public override void Reposition() {
        base.Reposition();
        DestroyBar();
        Update();
    }

    public override void Update() {

        // Do the update
        UpdatePosition();
    }

    void UpdatePosition() {
        // Reposition
        if ( bar != null ) {

            var pos = Map.MapToUI3D_Legacy( deObject.position3D );
            if ( deObject is DEObject_Unit )
                pos.y -= deObject.outerBounds.size.y * Map.tileHeightPixels;
            else
                pos.y -= deObject.outerBounds.size.y * Map.tileHeightPixels / 2;
            // Shifts left by 3% of the larger screen side, e.g. 57.6 px on a 1920x1080 screen.
            pos.x -= Screen.height > Screen.width ? Screen.height * 0.06f / 2 : Screen.width * 0.06f / 2;
            

            bar.position = pos;
            bar.UpdateGameObjectPosition();
        }
    }

    #endregion Update and shutdown
}
