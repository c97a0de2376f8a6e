/*
 * Every 183rd update, shows the owner when the town inventory holds at least one key item and
 * hides it otherwise. It also hides it while a tutorial controller is on the map. When it becomes
 * visible, a temporary handler on the rewards button replays a clicked animation and a sound for
 * about three seconds.
 */
using UnityEngine;
using Priralin;
using System;

public class UIHandler_EnableWhenKeysAvailable : UIButtonClickHandler
{
	int updateLoadBalancer;
	DEGameState gameState;
	
	public override bool Update ()
	{
		base.Update ();
		
		// The counter starts at 0, so the check runs on the first call and then once every 183
		// calls.
		if ( updateLoadBalancer++ % 183 == 0 )
		{
			if( Map.mapRoot != null && Map.mapRoot.FindHandler< UIHandler_TutorialController >() != null )
			{
				owner.visible = false;
				return true;
			}
			
			if( gameState == null )
			{
				gameState = (Game.currentScreen as GameScreen_Town).world;
			}

			if( gameState != null && gameState.inventory.CountItemsOfType< DEItem_Key >() > 0 )
			{
				if( !owner.visible )
				{
					DateTime start = DateTime.Now;
					UIControl_DrawCall dc = Game.uiSafeArea.FindControl<UIControl_Container>( "rewards_button", true ).FindControl<UIControl_DrawCall>( "button_drawcall", true );

                    int count = 0;
					dc.AddHandler( cw =>
                    {
                        // if 3 seconds have elapsed - terminate the handler
                        if (DateTime.Now.Subtract(start).TotalSeconds > 3)
                        {
                            dc.DetachAllAnimations();
                            return false;
                        }

                        // The target count is 1 in the first second, 3 in the second and 5 in the
                        // third. One play starts at once, and two more follow on consecutive
                        // frames at each whole second, each restarting the animation.
                        if (count < (int)DateTime.Now.Subtract(start).TotalSeconds * 2 + 1)
                        {
                            dc.DetachAllAnimations();
                            dc.AttachAnimation("AnimClips/RewardSafeClicked");
                            AudioManager.Play("prize_available");
                            count++;

                        }
                        return true;
                    }, null, null );
					
					owner.visible = true;
				}
			}
			else
			{
				owner.visible = false;
			}
		}
		return true;
	}
}
