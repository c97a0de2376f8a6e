/*
 * Holds one of two callbacks given at construction; OnClick_Impl calls whichever is set, passing
 * the owner cast to UIControl_Button, which is null for any other kind of control.
 */
using System;

namespace Priralin
{
	public class UIButtonClickHandler_Delegate : UIButtonClickHandler
	{
		Action onClick;
		Action<UIControl_Button> onClickButton;

		public UIButtonClickHandler_Delegate(Action onClick)
		{
			this.onClick = onClick;
		}

		public UIButtonClickHandler_Delegate(Action<UIControl_Button> onClick, bool withButton = true)
		{
			this.onClickButton = onClick;
		}

		public override void OnClick_Impl()
		{
			if (onClick != null)
			{
				onClick();
			}
			if (onClickButton != null)
			{
				onClickButton(owner as UIControl_Button);
			}
		}
	}
}
