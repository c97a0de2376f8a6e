using UnityEngine;

namespace Priralin
{
	/// <summary>
	/// A container that lays its visible children out one after another: in a column (default), in a row (axis="X"),
	/// or in rows that wrap at the grid's width (axis="XY").
	/// </summary>
	public class UIControl_Grid : UIControl_Container
	{
		int laidOutCount = -1;

		void Flow()
		{
			UIAxis axis = info != null && info.axis != null ? UIAxis.FromString(info.axis) : UIAxis.Y;
			float x = 0, y = 0, lineSize = 0;
			for (int i = 0; i < children.Count; i++)
			{
				UIControl c = children[i];
				if (!c.visible)
				{
					continue;
				}
				Rect d = c.dimensions;
				if (axis == UIAxis.XY && x > 0 && x + d.width > dimensions.width)
				{
					x = 0;
					y += lineSize;
					lineSize = 0;
				}
				d.x = x;
				d.y = y;
				c.dimensions = d;
				if (axis == UIAxis.Y)
				{
					y += d.height;
				}
				else
				{
					x += d.width;
					lineSize = Mathf.Max(lineSize, d.height);
				}
			}
			laidOutCount = children.Count;
			DrawCallChanged();
		}

		public override void Reposition()
		{
			base.Reposition();
			Flow();
		}

		public override void Pack()
		{
			Flow();
			base.Pack();
		}

		public override void Update()
		{
			base.Update();
			if (laidOutCount != children.Count)
			{
				Flow();
			}
		}
	}
}
