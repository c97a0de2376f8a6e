/*
 * Shows a bar for the next unit a producer is making whenever its progress is above zero, outside
 * battle mode, while it is not upgrading and still alive.
 */
using UnityEngine;
using Priralin;

public class RenderObject_ProgressBar_UnitProducer : RenderObject_ProgressBar {


    public RenderObject_ProgressBar_UnitProducer( DEObject_UnitProducer obj ) : base( obj ) {
    }

    public override void Update() {
        base.Update();

        var producer = deObject as DEObject_UnitProducer;
        if ( producer != null ) {
            float pct = producer.percentageCompleteNextItem;

            // Decided afresh every frame: any failing condition, including progress back at 0,
            // removes the bar.
            if ( pct > 0f && !producer.world.battleMode && producer.upgrading == false && deObject.hitPoints > 0f )
                CreateBar();
            else
                DestroyBar();

            if ( bar != null )
                SetProgress( pct, false );
        }
    }
}
