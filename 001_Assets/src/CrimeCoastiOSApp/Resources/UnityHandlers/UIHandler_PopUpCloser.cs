/*
 * Update binds the owner container once, then after two updates tracks taps outside the window and
 * the Escape key. StartClosingAnimation fades out and removes the nearest draw call and plays a
 * scale-out animation and a sound. It also strips handlers so nothing reacts while closing.
 */
using System;
using System.Linq;
using UnityEngine;
using Priralin;

/// <summary>Used to make pop-ups close when the user taps outside them or presses escape</summary>
public class UIHandler_PopUpCloser : UIControlHandler
{
	/// <summary>
	/// Fires only for a cancelled close: an outside tap, Escape, or StartClosingAnimation(true).
	/// </summary>
	public Action onCancelDelegate;
	/// <summary>
	/// Passed to the fade handler as onRemoved, so it fires once the pop-up has been removed from
	/// its parent.
	/// </summary>
	public Action onCloseDelegate;
	public Action onStartClosingDelegate;
	
	public string rootControlId = "popUpWindow";
	public bool closeOnOutsideTap = true;
	public bool allowEscapeToClose = true;
	
	private UIControl_Container popUp;
	public bool isClosing;
	private int updateCount;
	private bool startedOut = false;
	
	public UIHandler_PopUpCloser()
	{
	}
	
	public void StartClosingAnimation(bool canceled = false)
	{
		// Later calls return here, so delegates and sounds fire only once per handler.
		if (isClosing)
		{
			return ;
		}
		if (onStartClosingDelegate != null)
		{
			onStartClosingDelegate();
		}
		
		isClosing = true;
		
		UIControl_DrawCall closeControl = popUp as UIControl_DrawCall;
		//Try to find the nearest draw call
		if (closeControl == null)
		{
			closeControl = popUp != null ? popUp.FindParent<UIControl_DrawCall>(rootControlId) : null;
		}
		if (closeControl == null)
		{
			DEDebug.LogError("Unable to find draw call");
			return ;
		}
		
		// This fade removes closeControl from its parent after 0.15 s and then calls
		// onCloseDelegate.
		var fadeHandler = closeControl.AddHandler<UIHandler_FadeOutSubtreeAndDie>();
		fadeHandler.totalTime = 0.15f;
		fadeHandler.onRemoved = onCloseDelegate;

		
		UIControl_Container animatedContainer = closeControl.FindControl<UIControl_Container>("animatedFrame");
		if (animatedContainer == null)
		{
			animatedContainer = closeControl;
		}
		
		//If this changes, make sure to change UIControl_ReportIdeaPopup's handler
		animatedContainer.AddHandler(new UIControlHandler_AttachAnimation("AnimClips/ScaleOutWindows"));
		
		AudioManager.Play("ui_button_cancel");
		if (canceled && (onCancelDelegate != null))
		{
			onCancelDelegate();
		}

		var l = closeControl.FindControls<UIControl_Button>();//This is done so that you cannot click while animating
		for (int i = 0; (l != null) && (i < l.Count) ; ++ i)
		{
			l[i].RemoveAllHandlers();
		}

		closeControl.RemoveHandlersOfTypeRecursively<UIHandler_AlphaFadeIn>();
		closeControl.RemoveHandlersOfTypeRecursively<UIHandler_HighlightWhenButtonPressed>();
		closeControl.RemoveHandlersOfTypeRecursively<UIHandler_GameRenderDisabler>();
	}
	
	public override bool  Update()
	{
		if (popUp == null)
		{
			popUp = owner as UIControl_Container;
			if (popUp == null)
			{
				DEDebug.LogError("Invalid owner?");
			}
		}
		
		++ updateCount;
		
		if ((!closeOnOutsideTap) || (updateCount <= 2) || isClosing || (popUp == null))
		{
			//Do nothing if not closeable, it's too soon, or it's not setup correctly
		}
		else
		{
			if (Input.GetMouseButtonUp(0))
			{
				// Closing needs both the press and the release outside; a press inside and release
				// outside does not close.
				if ( startedOut && IsTouchOrMouseCollidingOutsideWindow())
				{
					StartClosingAnimation(true);
				}
				startedOut = false;
			}
			if ( Input.GetMouseButtonDown(0) && IsTouchOrMouseCollidingOutsideWindow())
			{
				startedOut = true;
			}
			else if ( !Input.GetMouseButton(0))
			{
				startedOut = false;
			}
		}
		
		if (allowEscapeToClose && (updateCount > 2) && Input.GetKeyUp(KeyCode.Escape) && owner.CanInteract())
		{
			StartClosingAnimation(true);
		}

		return true;
	}
	
	private bool IsTouchOrMouseCollidingOutsideWindow()
	{
		// A tap counts only when the owner's interaction priority is at least the current UI
		// priority.
		if (owner.CalcInteractionPriority() >= Game.uiCurrentInteractionPriority)
		{
			var coords = (Vector2)Input.mousePosition;
			// Converts from Unity's bottom-left mouse origin to a top-left origin before
			// hit-testing.
			coords.y = Screen.height - coords.y;
			if (!popUp.Collide(coords))
			{
				return true;
			}
		}
		return false;
	}
}
