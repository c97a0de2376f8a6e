/*
 * Base render object that only adds a protected draw-call field for subclasses.
 */
using UnityEngine;
using Priralin;

public class RenderObject_Renderable : RenderObject
{
	protected UIControl_DrawCall drawCall;
	
	//
	// Constructor
	//
	public RenderObject_Renderable( DEObject obj ) : base( obj )
	{
	}
}
