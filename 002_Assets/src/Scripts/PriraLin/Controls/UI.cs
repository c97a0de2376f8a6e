using UnityEngine;

namespace Priralin
{
	/// <summary>
	/// Root of the control tree. Each frame it finds the highest interaction priority shown, so that a modal popup blocks what is under it.
	/// </summary>
	public class UI : UIControl_Container
	{
		public static UI current;

		public int currentInteractionPriority { get; private set; }

		public UI()
		{
			SetInfo(new UIControlInfo());
			dimensions = new Rect(0, 0, Screen.width, Screen.height);
			current = this;
		}

		public override void Update()
		{
			if (dimensions.width != Screen.width || dimensions.height != Screen.height)
			{
				dimensions = new Rect(0, 0, Screen.width, Screen.height);
			}
			int highest = 0;
			Accept((UIControl c, int depth) =>
			{
				if (!c.visible)
				{
					return VisitResult.SkipBranch;
				}
				if (c.info != null && c.info.interactionPriority > highest)
				{
					highest = c.info.interactionPriority;
				}
				return VisitResult.Continue;
			});
			currentInteractionPriority = highest;
			if (Input.touchCount == 0 && !Input.GetMouseButton(0) && !Input.GetMouseButton(1))
			{
				UIControl_Button.buttonDown = null;
			}
			base.Update();
		}
	}
}
