namespace Priralin
{
	/// <summary>
	/// A &lt;fonts&gt; entry of the UI xml; its &lt;fontsize&gt; children are the sizes.
	/// </summary>
	public class UIFontInfo
	{
		public string id { get; set; }
		/// <summary>
		/// Unlike id, this is a field, and it stays null until it is assigned.
		/// </summary>
		public UIBitmapFontInfo[] sizes;
	}
}
