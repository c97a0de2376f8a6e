/*
 * Shows an upgrade progress bar over a living structure during its upgrade, creating it only on
 * the home town screen outside battle mode.
 */
using UnityEngine;
using Priralin;

public class RenderObject_ProgressBar_Upgrade : RenderObject_ProgressBar {

    public RenderObject_ProgressBar_Upgrade( DEObject_Structure obj ) : base( obj ) {
    }

    public override void Update() {
        base.Update();

        var structure = deObject as DEObject_Structure;
        if ( structure != null ) {
            // Screen and battle mode only gate creation; the bar is removed just when the upgrade
            // ends or the structure is destroyed.
            if ( structure.upgrading && structure.hitPoints > 0f && !structure.world.battleMode && Game.currentScreen is GameScreen_Town_Home && bar == null ) {
                CreateBar();
            } else if ( !structure.upgrading || structure.hitPoints <= 0f ) {
                if ( bar != null )
                    DestroyBar();
            }

            if ( bar != null )
                SetProgress( structure.upgradePercentage, true );
        }
    }
}
