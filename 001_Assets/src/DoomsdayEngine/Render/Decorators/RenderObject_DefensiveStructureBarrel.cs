/*
 * Draws a turret barrel on a sprite render object whose own image is a transparent pixel, leaving
 * barrel drawing and the shot pulse to BarreledDefensiveStructureVisuals without an alpha
 * gradient.
 */
using Priralin;
using UnityEngine;

public class RenderObject_DefensiveStructureBarrel : RenderObject_Sprite
{
	private BarreledDefensiveStructureVisuals visuals;
	public RenderObject_DefensiveStructureBarrel( DEObject_ShootingDefensiveStructure obj ) : base ( (DEObject)obj, "transparent_pixel" , -0.1f )
	{
		visuals = new BarreledDefensiveStructureVisuals( obj, false );
	}

	public override void Update ()
	{
		base.Update ();

		visuals.Update (this);
	}
}
