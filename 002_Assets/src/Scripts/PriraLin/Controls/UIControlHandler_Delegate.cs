/*
 * Adapts up to three optional callbacks into a control handler; each callback receives the owner,
 * and a null callback turns its event into a no-op.
 */
using System;

namespace Priralin
{
	public class UIControlHandler_Delegate : UIControlHandler
	{
		Func<UIControl, bool> evaluate;
		Action<UIControl> onClick;
		Action<UIControl> onDragOut;

		public UIControlHandler_Delegate(Func<UIControl, bool> evaluate = null, Action<UIControl> onClick = null, Action<UIControl> onDragOut = null)
		{
			this.evaluate = evaluate;
			this.onClick = onClick;
			this.onDragOut = onDragOut;
		}

		/// <summary>
		/// With no evaluate callback the handler stays attached; otherwise the callback's result
		/// decides whether it is kept.
		/// </summary>
		public override bool Update()
		{
			return evaluate != null ? evaluate(owner) : true;
		}

		public override void OnClick()
		{
			if (onClick != null)
			{
				onClick(owner);
			}
		}

		public override void OnDragOut()
		{
			if (onDragOut != null)
			{
				onDragOut(owner);
			}
		}
	}
}
