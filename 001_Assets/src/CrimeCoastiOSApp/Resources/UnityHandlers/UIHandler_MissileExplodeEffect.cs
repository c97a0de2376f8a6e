/*
 * Flashes the owning draw call for one second of unscaled time and then removes it from the tree.
 * Alpha is sin(timer·π)·0.8, so it rises to 0.8 at half a second and falls back to zero.
 */
using UnityEngine;
using Priralin;

public class UIHandler_MissileExplodeEffect : UIControlHandler
{
    public UIHandler_MissileExplodeEffect()
	{
	}
	
	private UIControl_DrawCall drawCall = null;
	private float timer = 0;
		
		
	public override bool Update ()
	{
		if (drawCall == null)
		{
			drawCall = owner as UIControl_DrawCall;
			var sprite =  (drawCall as UIControl_Container).FindControl<UIControl_Sprite>();
			sprite.MakeInfoUnique().SetColor(Color.white);
		}
		
		float alpha = Mathf.Sin(timer * Mathf.PI);
		
		timer += Time.unscaledDeltaTime;
		
		if (timer >= 1f)
		{
			owner.RemoveFromTree();
			owner = null;
			return false;
		}
			
		drawCall.uniqueMaterial.color = new Color(1,1,1,alpha * 0.8f);
		
		return base.Update ();
	}
}
