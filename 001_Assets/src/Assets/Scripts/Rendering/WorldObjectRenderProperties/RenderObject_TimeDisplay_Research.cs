/*
 * Shows a research facility's remaining research time over it while it is researching, has hit
 * points and is outside battle mode. The label is created or destroyed as that changes and
 * refreshed each frame.
 */
using UnityEngine;
using Priralin;

public class RenderObject_TimeDisplay_Research : RenderObject_TimeDisplay {

	public RenderObject_TimeDisplay_Research( DEObject obj ) : base( obj ) {
	}

	public override void Update() {

		DEObject_ResearchFacility researchFacility	= this.deObject as DEObject_ResearchFacility;
		bool show =
			researchFacility != null &&
			researchFacility.researching &&
			researchFacility.hitPoints > 0.0f &&
			!( researchFacility.world.battleMode );

		if ( show ) {
			if ( drawCall == null ) {
				CreateRender();
			}
		} else if ( drawCall != null ) {
			DestroyRender();
		}

		if ( drawCall != null ) {
			SetTimeLeft( researchFacility.researchTimeLeft );
		}
	}
}
