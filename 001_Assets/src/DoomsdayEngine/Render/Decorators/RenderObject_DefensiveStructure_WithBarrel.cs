/*
 * Keeps a turret barrel sprite in step with a shooting structure's current angle and level, and
 * pulses the render object when it fires. BarreledDefensiveStructureVisuals is driven from its
 * owner's Update after the base update. It rebuilds the barrel only when the angle or level
 * changes. When the draw call is missing, it resets its cached values so that a recreated draw
 * call gets the barrel again. RenderObject_DefensiveStructure_WithBarrel uses it with the alpha
 * gradient on.
 */
using Priralin;
using UnityEngine;

//
// This class will write the barrel image on top of a defensive structure's base image
//
public class BarreledDefensiveStructureVisuals {
	private DEObject_ShootingDefensiveStructure deObject;

	public bool useAlphaGradient;

	public int currentBestAngle = -1000;
	/// <summary>
	/// Starting at -1 means the first update that has a draw call rebuilds the barrel, even though
	/// the constructor already cached the angle, unless the level is -1.
	/// </summary>
	int lastLevel = -1;

	public BarreledDefensiveStructureVisuals( DEObject_ShootingDefensiveStructure deObject, bool useAlphaGradient ) {
		this.useAlphaGradient = useAlphaGradient;
		this.deObject = deObject;
		currentBestAngle = deObject.turretSprites.GetCurrentAngle();
	}

	public void Update( RenderObject ro ) {
		UIControl_DrawCall drawCall = ro.GetDrawCall();

		if ( drawCall != null )
		{
			int newAngle = deObject.turretSprites.GetCurrentAngle();

			if ( newAngle != currentBestAngle || ( ro.GetDEObject().level != lastLevel ) )
			{
				UpdateSprite( drawCall );

				currentBestAngle = newAngle;
				lastLevel = ro.GetDEObject().level;
			}
		}else{
			currentBestAngle = -1000;
			lastLevel = -1;
		}

		// Each firing cycle restarts an existing scale handler rather than stacking a second one;
		// when none exists, a new one is added that grows by 0.1 over 0.1 seconds.
		if ( ro != null && deObject.shotThisCycle )
		{
			RenderObjectHandler_QuickScale scaler = ro.FindFirstHandler< RenderObjectHandler_QuickScale >();

			if ( scaler == null )
			{
				RenderObjectHandler_QuickScale bloater = new RenderObjectHandler_QuickScale();
				bloater.growBy = 0.1f;
				bloater.totalTime = 0.1f;

				ro.AddHandler( bloater );
			}
			else
			{
				scaler.Reset();
			}
		}
	}

	private void UpdateSprite( UIControl_DrawCall drawCall ) {
		if ( drawCall != null )
		{
			Priralin.UISprite sprite = deObject.turretSprites.GetCurrentSprite();

			if ( sprite != null )
			{
				// An existing "barrel" control is reused; a new one is made from the template and
				// given the id "barrel" so later lookups find it.
				UIControl_Sprite spriteControl = drawCall.FindControl< UIControl_Sprite >("barrel", true);

				if ( spriteControl == null )
				{
					spriteControl = UISystem.CreateControl< UIControl_Sprite >( "spriteTemplate" );
					spriteControl.MakeInfoUnique();
					spriteControl.info.id = "barrel";
					spriteControl.alphaGradient = this.useAlphaGradient;
				}

				spriteControl.info.spriteId = sprite.id;
				spriteControl.info.preserveSpriteDimensions = true;

				// The offset is the negated sprite offsets as an "x,y" string; for example,
				// offsets 4 and 10 give "-4,-10".
				spriteControl.info.offset = -sprite.GetXOffset() + "," + -sprite.GetYOffset();
				// Removing the control from the tree before adding it keeps a reused control from
				// being added twice, and Rebuild then applies the changes.
				spriteControl.RemoveFromTree();
				drawCall.Add( spriteControl );


				drawCall.Rebuild();
			}
			else
			{
				DEDebug.LogError.Invoke ( "Unable to locate barrel sprite " + deObject.objectTypeId + " level " + deObject.level );
				sprite = deObject.turretSprites.GetCurrentSprite();
			}
		}
	}
}
public class RenderObject_DefensiveStructure_WithBarrel : RenderObject_DefensiveStructure
{
	private BarreledDefensiveStructureVisuals visuals;

	public RenderObject_DefensiveStructure_WithBarrel( DEObject_ShootingDefensiveStructure obj ) : base ( obj )
	{
		visuals = new BarreledDefensiveStructureVisuals( obj, true );
	}

	public override void Update ()
	{
		base.Update ();
		visuals.Update (this);
	}
}
