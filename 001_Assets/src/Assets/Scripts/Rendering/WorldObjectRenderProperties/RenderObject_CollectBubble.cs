/*
 * Shows a tappable collect bubble beside a structure and handles taps on it. Each frame, Update
 * combines the derived ShouldDisplay with a Town_Home screen check, a cooldown after collecting
 * and a random start delay. From that result it creates the bubble's draw call or fades it out.
 * Visible bubbles sit in the static activeBubbles list. On a left mouse press, ProcessInput tests
 * each listed bubble against the cursor, runs the derived DoCollect for hits, and then reports
 * input as consumed until every button and touch is released. Reset clears this static state.
 */
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public abstract class RenderObject_CollectBubble : RenderObject {
	
	private UIControl_DrawCall	drawCall;
	
	public static List<RenderObject_CollectBubble> activeBubbles	= null;

	static bool	waitForNoTouches = false;

	protected abstract bool				ShouldDisplay ();
	protected abstract void				DoCollect();
	protected abstract string	GetSpriteId();

	
	/// <summary>
	/// Offset in map tiles from the structure's position to the bubble centre. Both drawing and
	/// hit-testing use it, so the two stay in step.
	/// </summary>
	private Vector2 bubbleOffsetTiles	= new Vector2( 2.7f, -2.7f );
	/// <summary>
	/// Serves as the hit radius in tiles and, times 130, as the UI size: 3 tiles gives 390 by 390.
	/// </summary>
	private float bubbleSizeTiles {
		get { return 3.0f; }
	}
	
	/// <summary>
	/// Seconds left during which the bubble stays hidden after a collection.
	/// ProcessCollectionFromMousePosition sets it to 10.
	/// </summary>
	float showTimer = 0.0f;
	/// <summary>
	/// Delay of 0 to 3 seconds before the first showing. It only counts down while the bubble
	/// should display and is never reset, so later showings happen at once.
	/// </summary>
	float randomTimer = Random.value * 3;
	
	public RenderObject_CollectBubble( DEObject_Structure obj ) : base( obj ) {
	}

	int	_ShouldDisplay_stagger;
	bool	_ShouldDisplay_value;
	
	bool _ShouldDisplay() {
		if ( _ShouldDisplay_stagger++ % 30 == 0 ) {
			_ShouldDisplay_value	= this.ShouldDisplay();
		}
		return _ShouldDisplay_value;
	}
	
	public override void Update() {
		
		base.Update();
		bool shouldDisplay = this.ShouldDisplay();
		
		shouldDisplay	&= Game.currentScreenId == GameScreenId.Town_Home;
		
		// While the cooldown runs, the bubble is forced hidden, so an existing draw call is
		// destroyed below.
		if( showTimer > 0.0f ) {
			shouldDisplay = false;
			showTimer -= Time.deltaTime;
		}
		
		if( shouldDisplay ) {
			randomTimer -= Time.deltaTime;
		}
		
		if ( shouldDisplay && drawCall == null && randomTimer < 0.0f ) {
			this.CreateDrawCall();
		} else if( !shouldDisplay && drawCall != null ) {
			this.DestroyDrawCall();
		}
	}
	
	void UpdateDrawCallPosition() {
		if ( drawCall == null ) {
			return;
		}
		
		drawCall.MakeInfoUnique();
		drawCall.info.size		= ( 130.0f * this.bubbleSizeTiles ) + "," + ( 130.0f * this.bubbleSizeTiles );
		Vector2 uiPos			= Map.MapToUI( deObject.position2D + this.bubbleOffsetTiles );
		drawCall.info.offset	= uiPos.x + ", " + uiPos.y;
		drawCall.position		= uiPos;
	}
	
	/// <summary>
	/// Positions the control before adding it to the map root, and only then registers the bubble
	/// as active for input.
	/// </summary>
	void CreateDrawCall() {
		if ( drawCall != null ) {
			return;
		}
		
		drawCall = UISystem.CreateControl<UIControl_DrawCall>( "extractorPopUpDrawCall" );

		UIControl_Sprite	logo		= drawCall.FindControl<UIControl_Sprite>( "logo", true );
		
		logo.MakeInfoUnique().spriteId	= this.GetSpriteId();
		drawCall.info.zOffset	= -1002.0f;

		this.UpdateDrawCallPosition();
		Map.mapRoot.Add( drawCall );
		RenderObject_CollectBubble.AddActiveBubble( this );
	}
	
	/// <summary>
	/// Drops the reference at once while the fade handler finishes the old control, so Update can
	/// build a new one. The bubble leaves the active list even if no draw call existed.
	/// </summary>
	void DestroyDrawCall() {
		if ( drawCall != null ) {
			drawCall.AddHandler<UIHandler_FadeOutSubtreeAndDie>();
			drawCall	= null;
		}
		RenderObject_CollectBubble.RemoveActiveBubble( this );
	}
	
	public override void Reposition() {
		base.Reposition();
		this.UpdateDrawCallPosition();
	}
	
	public override void Shutdown() {
		base.Shutdown();
		DestroyDrawCall();
	}

	// Statics -----------------------------
	public static void AddActiveBubble( RenderObject_CollectBubble b ) {
		
		if ( b == null ) {
			
			DEDebug.LogError( "b is null." );
			return;
		}
		
		if ( activeBubbles == null ) {
			activeBubbles	= new List<RenderObject_CollectBubble>();
		}
		
		// Skips duplicates, so repeated creation never lists the same bubble twice.
		if ( !activeBubbles.Contains( b ) ) {
			activeBubbles.Add( b );
		}
	}

	public static void RemoveActiveBubble( RenderObject_CollectBubble b ) {
		
		if ( b == null ) {
			
			DEDebug.LogError( "b is null." );
			return;
		}

		if ( activeBubbles == null ) {
			return;
		}
		
		activeBubbles.Remove( b );
	}

	/// <summary>
	/// Checks every bubble without stopping at the first hit, so one click can collect several
	/// overlapping bubbles.
	/// </summary>
	public static bool CollectBubbles() {
		
		bool	collectedBubble	= false;
		for ( int i = 0; activeBubbles != null && i < activeBubbles.Count; i++ ) {
			if ( activeBubbles[ i ].ProcessCollectionFromMousePosition() ) {
				collectedBubble	= true;
			}
		}
		return collectedBubble;
	}

	/// <summary>
	/// Returns true on the collecting frame and on each later frame until the left button, right
	/// button and all touches are up. Callers can use this to ignore the rest of that gesture.
	/// </summary>
	public static bool ProcessInput() {
		if ( Input.GetMouseButtonDown( 0 ) ) {				
			if ( CollectBubbles() ) {
				waitForNoTouches = true;	// Eat touch
				return true;
			}
		} else {
			if ( waitForNoTouches ) {
				if ( Input.GetMouseButton( 0 ) == false && Input.GetMouseButton( 1 ) == false && Input.touchCount == 0 ) {
					waitForNoTouches	= false;
				}
			}
		}
		return waitForNoTouches;

	}

	// Processes collection if it can based on mouse pos. The derived class knows what it means to collect -- i.e. which function to call
	// Returns true if collected.
	private bool ProcessCollectionFromMousePosition() {
		
		if ( this.drawCall == null ) {
			DEDebug.LogError( "drawCall is null - this item shouldn't be in the active list!" );
		}
		
		Vector2 mp			= Map.TouchPosToMap( Input.mousePosition );
		Vector2 bubblePos	= deObject.position2D + this.bubbleOffsetTiles;
		
		// Compares squared distances against the 3-tile radius squared (9). For example, a bubble
		// at (12.7, 7.3) and a click at (14, 9) give 1.69 + 2.89 = 4.58, which counts as a hit.
		if ( ( bubblePos - mp ).sqrMagnitude <= this.bubbleSizeTiles * this.bubbleSizeTiles ) {
			this.DoCollect();
			showTimer	= 10.0f;
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Clears only the static list and input latch. Existing draw calls are left alone.
	/// </summary>
	public static void Reset() {
		activeBubbles = null;
		waitForNoTouches = false;
	}

}
