/*
 * Tints a button's background and shadow sprites by the button's enabled state. An enabled button
 * gets its original background color and a white shadow; a disabled one gets disabledColor on
 * both. Controls are found on the first Update, and the recolor runs only when the state changes.
 */
using UnityEngine;
using Priralin;

public class UIHandler_ColorEnableButton : UIControlHandler
{
	public Color disabledColor = new Color (1, 1, 1, 1);

	/// <summary>
	/// Used until the background sprite is found, then replaced with that sprite's color, with
	/// green as the default passed to GetColor.
	/// </summary>
	Color originalButtonColor = UIColor.green;

	UIControl_Button button;
	UIControl_Sprite shadow;
	UIControl_Sprite sprite;

	/// <summary>
	/// -1 matches neither 0 nor 1, so the first frame that has both controls always applies colors.
	/// </summary>
	int state = -1;

	public override bool Update ()
	{
		if ( button == null )
		{
			sprite = (owner as UIControl_Container).FindControl<UIControl_Sprite>( "button_background", true );
			shadow = (owner as UIControl_Container).FindControl<UIControl_Sprite> ("button_shadow", true);
			
			button = (owner as UIControl_Container).FindControl< UIControl_Button >(true);
			
			if( sprite != null ) 
			{
				originalButtonColor = sprite.info.GetColor(UIColor.green);
			}
		}
		
		if( button != null && sprite != null )
		{
			int result = button.enabled ? 1 : 0;
			if( state != result )
			{
				if( result == 1 )
				{
					sprite.MakeInfoUnique().SetColor(originalButtonColor);
					if (shadow != null) 
					{
						shadow.MakeInfoUnique().SetColor (Color.white);
					}
				}
				else
				{
					sprite.MakeInfoUnique().SetColor(disabledColor);
					
					if (shadow != null) 
					{
						shadow.MakeInfoUnique().SetColor (disabledColor);
					}
				}
				
				owner.DrawCallChanged();
				state = result;
			}
		}
		return true;
	}
	
}
