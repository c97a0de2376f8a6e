using UnityEngine;

//
// A handler that will quickly scale an object as an indicator of damaging it
//
public class RenderObjectHandler_QuickScale : RenderObjectHandler
{
	private float timer;

	public float totalTime = 0.25f;

	public float growBy = 0.2f;

	public void Reset()
	{
		timer = 0;
	}

	public override bool Update()
	{
		Priralin.UIControl_DrawCall drawCall = owner.GetDrawCall();

		if ( drawCall != null )
		{
			timer += Time.unscaledDeltaTime;

			if ( timer < totalTime )
			{
				float val = 1f + (1f - Mathf.Abs( timer - totalTime/2 )/ (totalTime/2)) * growBy;

				drawCall.GetGameObject().transform.localScale = new Vector3( val, val, val );

				return true; // keep going..
			}
			// Otherwise we've exceeded our time, make sure this is 1f, and then end the handler..
			drawCall.GetGameObject().transform.localScale = Vector3.one;

			return false;
		}

		return true; // Keep going..
	}
}
