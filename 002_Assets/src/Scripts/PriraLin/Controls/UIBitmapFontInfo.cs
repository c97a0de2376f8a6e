namespace Priralin
{
	/// <summary>
	/// A &lt;fontsize&gt; entry: used for desired sizes in [rangeMin, rangeMax); glyphs are sprites named glyphPrefix + character code in the atlas atlasId.
	/// </summary>
	public class UIBitmapFontInfo
	{
		public float rangeMin { get; set; }
		public float rangeMax { get; set; }
		public float charSize { get; set; }
		public string atlasId { get; set; }
		public string glyphPrefix { get; set; }
	}
}
