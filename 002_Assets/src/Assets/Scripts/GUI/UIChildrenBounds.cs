using System;
using UnityEngine;

namespace Priralin {
	/// <summary>
	/// Helper class to find the bounding box of all the children of a container
	/// </summary>
	public class UIChildrenBounds : UIControlVisitor {
		private UIControl parent;
		private bool bFirst = true;
		public Rect bounds = new Rect(0f, 0f, 0f, 0f);

		/// <summary>
		/// Constructor. Needs the control to parent
		/// </summary>
		/// <param name="parent">The root UIControl</param>
		public UIChildrenBounds(UIControl parent) {
			this.parent = parent;
		}

		/// <summary>
		/// Find the bounds of all the children of a UIControl_Container
		/// </summary>
		/// <param name="c">The root UIControl_Container</param>
		/// <returns>A Rect from the resulting bounding container</returns>
		public static Rect FindChildrenBounds(UIControl_Container c) {
			if (c == null) {
				Debug.LogError("c is null");
				return new Rect(0f, 0f, 0f, 0f);
			}
			UIChildrenBounds cb = new UIChildrenBounds(c);
			c.Accept(cb);
			return cb.bounds;
		}

		public VisitResult Visit(UIControl c, int depth) {
			if (c == parent) return VisitResult.Continue;

			if (!bFirst) {
				Rect bounds2 = c.ComputeScreenRect();
				if (bounds.x > bounds2.x) {
					float w = bounds.x - bounds2.x;
					bounds.x = bounds2.x;
					bounds.width += w;
				}
				if (bounds.y > bounds2.y) {
					float h = bounds.y - bounds2.y;
					bounds.y = bounds2.y;
					bounds.height += h;
				}
				if (bounds.yMax < bounds2.yMax) bounds.yMax = bounds2.yMax;
				if (bounds.xMax < bounds2.xMax) bounds.xMax = bounds2.xMax;
			} else {
				bounds = c.ComputeScreenRect();
				bFirst = false;
			}

			// take the decision of whether to visit the children or not
			if (c.info.metadata != null && c.info.metadata.Contains("cb_opt_hint")) return VisitResult.SkipBranch;

			return VisitResult.Continue;
		}
	}
}
