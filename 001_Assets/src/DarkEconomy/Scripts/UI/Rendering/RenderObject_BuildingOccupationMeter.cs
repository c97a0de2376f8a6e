/*
 * Shows a progress bar of used over total housing space for 1.5 s after the used space changes.
 * The bar is hidden when the structure has no housing or is destroyed.
 */
using UnityEngine;
using Priralin;

// Shows how full a unit storage is for a moment whenever units move in or out
public class RenderObject_BuildingOccupationMeter : RenderObject_ProgressBar {

    private float timer;
    private int previousUsedHousingSpace = -1;

    public RenderObject_BuildingOccupationMeter( DEObject_Structure obj ) : base( obj ) {
        // The structure passed in must be a DEObject_UnitStorage, or this cast yields null and the
        // read throws.
        previousUsedHousingSpace = ( obj as DEObject_UnitStorage ).usedHousingSpace;
    }

    public override void Update() {
        base.Update();

        var storage = deObject as DEObject_UnitStorage;
        // Any change in occupancy restarts the 1.5 s display.
        if ( previousUsedHousingSpace != storage.usedHousingSpace ) {
            timer = 1.5f;
            previousUsedHousingSpace = storage.usedHousingSpace;
        }

        int housingSpace = storage.CalcHousingSpace();
        if ( timer > 0f && housingSpace > 0 && deObject.hitPoints > 0f ) {
            timer -= Time.deltaTime;

            if ( bar == null )
                CreateBar();

            if ( bar != null )
                SetProgress( (float) storage.usedHousingSpace / housingSpace, false );
        } else {
            if ( bar != null )
                DestroyBar();
        }
    }
}
