/*
 * Shows a countdown to the next troop request under a localized heading line. It appears when not
 * in battle mode, when totalCostToRequestNow is positive and when no party is going on.
 */
using UnityEngine;
using Priralin;

public class RenderObject_TimeDisplay_TroopRequest : RenderObject_TimeDisplay {

	public RenderObject_TimeDisplay_TroopRequest( DEObject obj ) : base( obj ) {
	}

	public override void Update() {

		DEObject_Club club	= this.deObject as DEObject_Club;

		bool mayDisplay = club != null && !( club.world.battleMode ) && club.totalCostToRequestNow > 0 && !club.isThereAPartyGoingOn;
		if ( mayDisplay ) {
			if ( drawCall == null ) {
				CreateRender();
				Adjust();
			}

		} else if ( drawCall != null ) {
			DestroyRender();
		}

		if ( drawCall != null ) {
			SetTimeLeft( club.timeToNextRequest, UIText.Get( "request_troops_next" ) + "\n" );
		}
	}

	public override void Reposition() {
		base.Reposition();
		Adjust();
	}

	/// <summary>
	/// Centres the label text, fits it to the parent width, realigns, then raises the control by 20
	/// UI units. It runs after creation and again after each base Reposition.
	/// </summary>
	void Adjust() {
		if ( drawCall != null ) {
			drawCall.FindControl<UIControl_Label>( true ).MakeInfoUnique().textAlign = "center";
			drawCall.FindControl<UIControl_Label>( true ).info.fitToParentWidth = true;
			drawCall.Realign();
			drawCall.position	+= new Vector2(0,-20);
		}
	}
}
