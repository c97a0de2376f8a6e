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

		/// <summary>
		/// The last shown control that raises the priority to the highest one (of popups at that priority, the one on top): only its branch interacts.
		/// </summary>
		public UIControl currentInteractionOwner { get; private set; }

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
			UIControl owner = null;
			Accept((UIControl c, int depth) =>
			{
				if (!c.visible)
				{
					return VisitResult.SkipBranch;
				}
				if (c.info != null && c.info.interactionPriority >= highest && c.info.interactionPriority > (c.parent != null ? c.parent.CalcInteractionPriority() : 0))
				{
					highest = c.info.interactionPriority;
					owner = c;
				}
				return VisitResult.Continue;
			});
			currentInteractionPriority = highest;
			currentInteractionOwner = owner;
			if (Input.touchCount == 0 && !Input.GetMouseButton(0) && !Input.GetMouseButton(1))
			{
				UIControl_Button.buttonDown = null;
			}
			base.Update();
		}
	}
}
