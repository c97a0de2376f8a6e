/*
 * Flashes a health bar for 0.35 seconds after a map object's hit points change, and only while it
 * is still alive.
 */
using UnityEngine;
using Priralin;

public class RenderObject_ProgressBar_Health : RenderObject_ProgressBar {

    private float timer;
    private float previousHitpoints = -1f;

    public RenderObject_ProgressBar_Health( DEObject obj ) : base( obj ) {
        // Seeded from the current hit points so no bar appears on the first frame.
        previousHitpoints = obj.hitPoints;
    }

    public override void Update() {
        base.Update();

        if ( previousHitpoints != deObject.hitPoints ) {
            timer = 0.35f;
            previousHitpoints = deObject.hitPoints;
        }

        if ( timer > 0f && deObject.hitPoints > 0f ) {
            timer -= Time.deltaTime;

            if ( bar == null )
                CreateBar();

            if ( bar != null ) {
                // Fraction of maximum health, e.g. 30 of 120 gives 0.25.
                float pct = deObject.hitPoints / deObject.CalcMaxHitPoints();
                SetProgress( pct, true );
            }
        } else {
            if ( bar != null )
                DestroyBar();
        }
    }
}
