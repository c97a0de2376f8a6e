/*
 * Four fixed instances stand for the axes, so axes compare by reference. FromString trims and
 * upper-cases its input, so " xy " gives XY, while null or any other text gives invalid.
 */
namespace Priralin
{
	/// <summary>
	/// Movement axis of a scroll pane or grid.
	/// </summary>
	public sealed class UIAxis
	{
		public static readonly UIAxis X = new UIAxis("X");
		public static readonly UIAxis Y = new UIAxis("Y");
		public static readonly UIAxis XY = new UIAxis("XY");
		public static readonly UIAxis invalid = new UIAxis("invalid");

		readonly string name;

		UIAxis(string name)
		{
			this.name = name;
		}

		public static UIAxis FromString(string s)
		{
			switch (s == null ? "" : s.Trim().ToUpperInvariant())
			{
				case "X": return X;
				case "Y": return Y;
				case "XY": return XY;
				default: return invalid;
			}
		}

		public override string ToString()
		{
			return name;
		}
	}
}
