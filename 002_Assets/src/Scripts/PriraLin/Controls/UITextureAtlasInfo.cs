namespace Priralin
{
	/// <summary>
	/// An &lt;atlases&gt; entry of the UI xml.
	/// </summary>
	public class UITextureAtlasInfo
	{
		public string id { get; set; }
		public string resourcePath { get; set; }
	}
}
