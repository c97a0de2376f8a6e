/*
 * Shows the time until a unit producer's next item. It appears while the producer has hit points,
 * is outside battle mode and is not upgrading. The time left must also be positive, so zero hides
 * it.
 */
using System;
using UnityEngine;
using Priralin;

public class RenderObject_TimeDisplay_TrainUnit : RenderObject_TimeDisplay {

	public RenderObject_TimeDisplay_TrainUnit( DEObject obj ) : base( obj ) {
	}

	public override void Update() {

		DEObject_UnitProducer	unitProducer	= this.deObject as DEObject_UnitProducer;
		TimeSpan timeLeft						= unitProducer.timeLeftNextItem;

		bool show =
			unitProducer != null &&
			unitProducer.hitPoints > 0.0f &&
			!( deObject.world.battleMode ) &&
			timeLeft.TotalSeconds > 0 &&
			!unitProducer.upgrading;

		if ( show ) {
			if ( drawCall == null ) {
				CreateRender();
			}
		} else if ( drawCall != null ) {
			DestroyRender();
		}

		if ( drawCall != null ) {
			SetTimeLeft( timeLeft );
		}
	}
}
