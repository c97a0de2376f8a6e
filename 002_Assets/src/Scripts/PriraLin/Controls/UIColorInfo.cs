using UnityEngine;

namespace Priralin
{
	/// <summary>
	/// A &lt;colors&gt; entry: id and color ("r,g,b,a" 0-255 or "#RRGGBBAA").
	/// </summary>
	public class UIColorInfo
	{
		public string id { get; set; }
		public string color { get; set; }

		public Color unityColor
		{
			get { return UIColorCoding.ParseColorString(color, Color.white); }
		}
	}
}
