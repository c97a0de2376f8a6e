/*
 * Shows a structure's remaining upgrade time while it is upgrading, has hit points, is outside
 * battle mode and the current screen is GameScreen_Town_Home.
 */
using UnityEngine;
using Priralin;

public class RenderObject_TimeDisplay_Upgrade : RenderObject_TimeDisplay {

	public RenderObject_TimeDisplay_Upgrade( DEObject obj ) : base( obj ) {
	}

	public override void Update() {

		DEObject_Structure	structure	= this.deObject as DEObject_Structure;

		bool mayDisplay = structure != null && structure.upgrading && structure.hitPoints > 0.0f && !( structure.world.battleMode ) && Game.currentScreen is GameScreen_Town_Home;

		if ( mayDisplay ) {
			if ( drawCall == null ) {
				CreateRender();
			}
		} else if ( drawCall != null ) {
			DestroyRender();
		}

		if ( drawCall != null ) {
			SetTimeLeft( structure.timeLeftToUpgrade );
		}
	}
}
