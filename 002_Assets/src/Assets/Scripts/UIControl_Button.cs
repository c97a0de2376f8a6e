using UnityEngine;
using System;

namespace Priralin
{
	/// <summary>
	/// A button with 3 states: Normal, Down, and Disabled
	/// </summary>
	public class UIControl_Button : UIControl_Container
	{
		/// <summary>
		/// Gets or sets a value indicating whether the specified button is enabled/disabled
		/// </summary>
		/// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
		public bool enabled = true;

		protected UIControl controlNormal;
		protected UIControl controlDown;
		protected UIControl controlDisabled;
		protected bool isPressed;
		protected bool isPressedOnce;
		protected bool buttonHeldActionCalled;
		protected DateTime pressStarted = DateTime.MinValue;
		
		//public callback for when the button is held for 0.75 seconds
		public System.Action buttonHeldAction;
		protected bool wasPressed;
		protected bool wasDown;
		protected bool clickedOnce;
		protected bool disabled;
		protected bool firstUpdate = true;
		protected bool shouldCancelClick;
		protected Vector2 pressPosition = Vector2.zero;
		protected float autoRepeatTimer;
		
		private int lastFrameTouchDown;
		
		
		/// <summary>
		/// Hides the normal, down and disabled state controls and shows the specified one
		/// </summary>
		/// <param name='c'> Specified control </param>
		protected void SetActiveControl(UIControl c)
		{
			if (controlNormal != null)
			{
				controlNormal.visible = false;
			}
			if (controlDown != null)
			{
				controlDown.visible = false;
			}
			if (controlDisabled != null)
			{
				controlDisabled.visible = false;
			}
			if (c != null)
			{
				c.visible = true;
			}
		}
		
		/// <summary>
		/// Initialize the specified UIControlInfo.
		/// </summary>
		/// <param name='info'> UIConstrolInfo </param>
		public override void Init(UIControlInfo info)
		{
			this.controlNormal = UISystem.CreateControl<UIControl>(info.normalControlId);
			this.controlDown = UISystem.CreateControl<UIControl>(info.downControlId);
			this.controlDisabled = UISystem.CreateControl<UIControl>(info.disabledControlId);
			
			if (controlNormal != null)
			{
				Add(controlNormal, false);
			}
			if (controlDown != null)
			{
				Add(controlDown, false);
			}
			if (controlDisabled != null)
			{
				Add(controlDisabled, false);
			}
			
			// Controls created from ids are added before base.Init. Name lookups run after it, and
			// only for states without an id-created control.
			base.Init(info);
			if (controlNormal == null)
			{
				controlNormal = this.FindControl<UIControl>("normal");
			}
			if (controlDown == null)
			{
				controlDown = this.FindControl<UIControl>("down");
			}
			if (controlDisabled == null)
			{
				controlDisabled = this.FindControl<UIControl>("disabled");
			}
			firstUpdate = true;
		}
		
		
		/// <summary>
		/// Handles functionality on button clicks
		/// </summary>
		protected virtual void OnClick()
		{
			// Global debounce: a click from a different button within 0.25 s of the last accepted
			// click is dropped. The same button always passes, which lets auto-repeat send several
			// clicks in one frame.
			if ((DateTime.Now.Subtract(OnClick_LastClick).TotalSeconds > .25) || OnClick_LastButton == this)
			{
				OnClick_LastClick = DateTime.Now;
				OnClick_LastButton = this;
				
				if (handlers != null)
				{
					for (int i = 0; handlers != null && i < handlers.Count; i++)
					{
						UIControlHandler handler = handlers[i];
						if (handler != null)
						{
							handler.OnClick();
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Determines if the last frame is clicked
		/// </summary>
		/// <returns><c>true</c> if clicked; otherwise, <c>false</c>.</returns>
		public bool Clicked()
		{
			return (visible && wasPressed && !shouldCancelClick);
		}
		
		/// <summary>
		/// Determines if the last frame was clicked and the click has not been 'used'
		/// </summary>
		/// <returns><c>true</c> if clicked once; otherwise, <c>false</c>.</returns>
		public bool ClickedOnce()
		{
			// True at most once per frame, since clickedOnce is reset in Update.
			if (Clicked() && clickedOnce == false)
			{
				clickedOnce = true;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Determines if the button is pressed and the click has not been 'used'
		/// </summary>
		/// <returns><c>true</c> if is pressed once; otherwise, <c>false</c>.</returns>
		public bool IsPressedOnce()
		{
			return this.isPressedOnce;
		}
		
		/// <summary>
		/// Determines if the touch is over button
		/// </summary>
		/// <returns><c>true</c> if pressed; otherwise, <c>false</c>.</returns>
		public bool IsPressed()
		{
			return this.isPressed;
		}
		
		/// <summary>
		/// Update the button
		/// </summary>
		public override void Update()
		{
			base.Update();
			
			if (firstUpdate)
			{
				SetActiveControl(this.controlNormal);
				firstUpdate = false;
			}
			
			// Per-frame results are cleared before the state update. Clicked and ClickedOnce then
			// report only this frame.
			this.wasPressed = false;
			this.isPressedOnce = false;
			this.clickedOnce = false;
			if (enabled == false)
			{
				Update_Disabled();
			}
			else
			{
				Update_Enabled();
			}
			
			Update_AutoRepeat();
		}
		
		
		public static UIControl_Button buttonDown = null;
		
		/// <summary>
		/// Updates the button if disabled
		/// </summary>
		private void Update_Disabled()
		{
			// disabled records that the disabled visuals are applied, so the switch happens once
			// per transition.
			if (this.disabled == false)
			{
				this.disabled = true;
				this.isPressed = false;
				this.wasPressed = false;
				SetActiveControl (this.controlDisabled);
			}
		}
		
		
		/// <summary>
		/// Updates the button if it is able to be interacted with
		/// </summary>
		protected virtual void Update_Enabled()
		{
			// Re-enabling restores the normal visuals and drops any press left from before.
			if (this.disabled)
			{
				SetActiveControl(this.controlNormal);
				this.isPressed = false;
				this.wasPressed = false;
				this.disabled = false;
			}
			
			if (CanInteract() == false)
			{
				return;
			}
			
			bool isMouseOrTouchOver = false;
			if (Input.touchCount > 0 || Input.GetMouseButton(0) || Input.GetMouseButton(1))
			{
				// Set to 2 and post-decremented below, so the hover test runs on this frame and
				// one more. The release frame still sees the pointer over the button and can fire
				// the click.
				this.lastFrameTouchDown = 2;
			}
			
			if (this.lastFrameTouchDown-- > 0)
			{
				isMouseOrTouchOver = IsMouseOrTouchOver();
			}
			
			// With allowOnlyOneButtonDown, only the button recorded in buttonDown, or any button
			// when none is recorded, reacts to the pointer.
			if (isMouseOrTouchOver && (info.allowOnlyOneButtonDown == false || UIControl_Button.buttonDown == this || UIControl_Button.buttonDown == null))
			{
				if (IsMouseButtonPressed())
				{
					// wasDown is last frame's raw input. A press that began elsewhere and slid
					// onto the button does not press it, unless it is already pressed.
					if (this.isPressed || this.wasDown == false)
					{
						UIControl_Button.buttonDown = this;
						if (this.isPressed == false)
						{
							this.isPressed = true;
							this.pressStarted = DateTime.Now;
							this.isPressedOnce = true;
							SetActiveControl(this.controlDown);
							
							this.pressPosition = GetMouseOrTouchPosition();
							this.shouldCancelClick = false;
							this.buttonHeldActionCalled = false;
						}
						else if (this.info != null && this.info.scrollSensitive == true)
						{
							// Squared distance, so this means the pointer moved more than 50
							// pixels from where the press began. That is treated as a scroll, and
							// the click is cancelled.
							if ((this.pressPosition - GetMouseOrTouchPosition()).sqrMagnitude > 50*50)
							{
								this.shouldCancelClick = true;
								this.isPressed = false;
								InvokeDragOutHandlersIfTouchPositionAllowed();
							}
						}
						
						if (this.buttonHeldAction != null && this.buttonHeldActionCalled == false)
						{
							// Fires once per press after 0.75 s of holding. It also cancels the
							// click, so releasing afterwards does not call OnClick.
							if ((DateTime.Now.Subtract(pressStarted)).TotalSeconds > 0.75f)
							{
								this.buttonHeldActionCalled = true;
								this.shouldCancelClick = true;
								this.isPressed = false;
								SetActiveControl(this.controlNormal);
								this.buttonHeldAction();
							}
						}
					}
				}
				else if (this.isPressed)
				{
					SetActiveControl(this.controlNormal);
					this.isPressed = false;
					this.wasPressed = true;
					
					if (this.shouldCancelClick == false)
					{
						OnClick();
					}
				}
			}
			else
			{
				if (this.isPressed)
				{
					SetActiveControl(this.controlNormal);
					this.isPressed = false;
					this.wasPressed = false;
					
					InvokeDragOutHandlersIfTouchPositionAllowed();
				}
			}
			// Raw input state, read by the next frame's press check.
			this.wasDown = Input.touchCount > 0 || Input.GetMouseButton(0) || Input.GetMouseButton(1);
		}
		
		
		/// <summary>
		/// Determines if the drag direction has be allowed
		/// </summary>
		/// <returns><c>true</c> if is drag out direction allowed; otherwise, <c>false</c>.</returns>
		private bool IsDragOutDirectionAllowed()
		{
			// A null list allows every direction.
			if (info.allowedDragOutDirections == null)
			{
				return true;
			}
			
			Rect r = ComputeScreenRect();
			Vector2 v = Input.mousePosition;
			// Unity reports y from the bottom. It is flipped to be measured from the top, like the
			// rects it is compared with.
			v.y = Screen.height - v.y;
			if (v.x < r.x && !info.allowedDragOutDirections.Contains("left"))
			{
				return false;
			}
			if (v.x > r.x + r.width && !info.allowedDragOutDirections.Contains("right"))
			{
				return false;
			}
			if (v.y < r.y && !info.allowedDragOutDirections.Contains("up"))
			{
				return false;
			}
			if (v.y > r.y + r.height && !info.allowedDragOutDirections.Contains("down"))
			{
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Invokes the drag out handlers if touch position is allowed
		/// </summary>
		private void InvokeDragOutHandlersIfTouchPositionAllowed()
		{
			if (IsDragOutDirectionAllowed() == false)
			{
				return;
			}
			
			for (int i = 0; handlers != null && i < handlers.Count; i++)
			{
				UIControlHandler handler = handlers[i];
				if (handler != null)
				{
					handler.OnDragOut();
				}
			}
		}
		
		bool Update_AutoRepeat_cancelClicks;
		
		public void CancelAutoRepeat()
		{
			Update_AutoRepeat_cancelClicks = true;
		}
		
		/// <summary>
		/// Handles click repeating of button
		/// </summary>
		private void Update_AutoRepeat()
		{
			if (info.autoRepeat == false || CanInteract() == false || enabled == false)
			{
				return;
			}
			
			if (info.scrollSensitive == true)
			{
				if ((this.pressPosition - GetMouseOrTouchPosition()).sqrMagnitude > 50*50)
				{
					Update_AutoRepeat_cancelClicks = true;
				}
				
			}
			
			// The cancel flag survives until touch and the left button are both released. Only
			// then can a new hold repeat again.
			if (Input.touchCount == 0 && Input.GetMouseButton(0) == false)
			{
				Update_AutoRepeat_cancelClicks = false;
			}
			if (Update_AutoRepeat_cancelClicks == true)
			{
				return;
			}
			
			if (IsMouseOrTouchOver() && IsMouseButtonPressed())
			{
				this.autoRepeatTimer += Time.deltaTime;
				// The first repeat needs 0.7 s of holding. Resetting to 0.65 then gives a repeat
				// whenever another 0.05 s has built up.
				if (autoRepeatTimer > 0.7f)
				{
					this.autoRepeatTimer = 0.65f;
					// Lets the next frame's Update_Enabled accept the held input as a new press,
					// even after the press was cancelled.
					this.wasDown = false;
					
					int clicksToSend = 1;
					// Repeats 0-4 send 1 click, 5-10 send 2, and 11 and later send 5.
					if (info.incrementalAutoRepeat == true)
					{	
						if (Update_AutoRepeat_count > 10)
						{
							clicksToSend = 5;
						}
						else if (Update_AutoRepeat_count >= 5)
						{
							clicksToSend = 2;
						}
						else
						{
							clicksToSend = 1;
						}
					}
					for (int i = 0; i < clicksToSend; i++)
					{
						OnClick();
					}
					Update_AutoRepeat_count += 1;
				}
			}
			else
			{
				this.autoRepeatTimer = 0;
				Update_AutoRepeat_count = 0;
			}
		}
		static DateTime OnClick_LastClick = DateTime.MinValue;
		static UIControl_Button OnClick_LastButton = null;
		private int Update_AutoRepeat_count = 0;
		
		/// <summary>
		/// Checks to see if the registered touch input is over a button defined control
		/// </summary>
		/// <returns><c>true</c> if has active touch; otherwise, <c>false</c>.</returns>
		private bool HasActiveTouch()
		{
			if (Input.touchCount > 0)
			{
				foreach (Touch t in Input.touches)
				{
					Vector2 v = t.position;
					v.y = Screen.height - v.y;
					if (Collide(v))
					{
						// Ended and Canceled touches do not count. On the release frame the button
						// reads as not pressed, so the click branch runs.
						if (t.phase == TouchPhase.Began ||
							t.phase == TouchPhase.Moved ||
						    t.phase == TouchPhase.Stationary)
						{
							return true;
						}
					}
				}
			}
			return false;
		}
		
		
		/// <summary>
		/// Determines if the mouse or touch input has been registered
		/// </summary>
		/// <returns><c>true</c> if is mouse button pressed; otherwise, <c>false</c>.</returns>
		protected bool IsMouseButtonPressed()
		{
			return Input.GetMouseButton(0) || Input.GetMouseButton(1)
				|| HasActiveTouch();
		}
		
		/// <summary>
		/// Gets the mouse or touch position
		/// </summary>
		/// <returns>The mouse or touch position.</returns>
		protected Vector2 GetMouseOrTouchPosition()
		{
			Vector2 v;
			// Uses the first touch only, and falls back to the mouse when there are no touches.
			foreach (Touch t in Input.touches)
			{
				v = t.position;
				v.y = Screen.height - v.y;
				return v;
			}
			v = Input.mousePosition;
			v.y = Screen.height - v.y;
			return v;
		}
		
		/// <summary>
		/// Determines if the mouse or touch is over.
		/// </summary>
		/// <returns><c>true</c> if is mouse or touch over; otherwise, <c>false</c>.</returns>
		protected bool IsMouseOrTouchOver()
		{
			Vector2 v;
			if (Input.touchCount > 0)
			{
				foreach (Touch t in Input.touches)
				{
					v = t.position;
					v.y = Screen.height - v.y;
					if (CollideWithClipping(v))
					{
						return true;
					}
				}
			}
			
			v = Input.mousePosition;
			v.y = Screen.height - v.y;
			return CollideWithClipping(v);
		}
		
		/// <summary>
		/// Determines if the current controller has clipping checks and if the rectangle collides
		/// </summary>
		/// <returns><c>true</c> if has clipping and collides; otherwise, <c>false</c>.</returns>
		/// <param name='pos'> Current mouse or touch position </param>
		private bool CollideWithClipping(Vector2 pos)
		{
			if (Collide(pos))
			{
				if (info.enableClipping == false)
				{
					return true;
				}
				else
				{
					Rect clippingRect;
					// Without a clipping rect, a hit on the control counts as unclipped.
					if (ComputeClippingRect(out clippingRect) == false)
					{
						return true;
					}
					
					if (clippingRect.Contains(pos))
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
