/*
 * Shows a research progress bar over a research facility while it is researching and alive, filled
 * from its completion percentage.
 */
using UnityEngine;
using Priralin;

public class RenderObject_ProgressBar_Research : RenderObject_ProgressBar {

    public RenderObject_ProgressBar_Research( DEObject_Structure obj ) : base( obj ) {
    }

    public override void Update() {
        base.Update();

        var research = deObject as DEObject_ResearchFacility;
        if ( research != null ) {
            // Battle mode only blocks creating the bar; an existing bar is removed just when
            // research stops or hit points reach zero.
            if ( research.researching && research.hitPoints > 0f && !research.world.battleMode && bar == null ) {
                CreateBar();
            } else if ( !research.researching || research.hitPoints <= 0f ) {
                if ( bar != null )
                    DestroyBar();
            }

            if ( bar != null )
                SetProgress( research.researchPercentageComplete, false );
        }
    }
}
