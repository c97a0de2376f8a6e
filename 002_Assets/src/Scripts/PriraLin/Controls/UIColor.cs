using UnityEngine;

namespace Priralin
{
	/// <summary>
	/// Named colours of the UI palette.
	/// </summary>
	public static class UIColor
	{
		public static readonly Color green = new Color(0.42f, 0.85f, 0.2f, 1f);
		public static readonly Color lightDarkBlue = new Color(0.25f, 0.45f, 0.75f, 1f);
	}
}
