namespace Priralin
{
	/// <summary>
	/// One size of a bitmap font.
	/// </summary>
	public class UIBitmapFont
	{
		public UIBitmapFontInfo info;
		public float charSize;

		public static UIBitmapFont FromInfo(UIBitmapFontInfo info)
		{
			if (info == null)
			{
				return null;
			}
			UIBitmapFont font = new UIBitmapFont();
			font.info = info;
			font.charSize = info.charSize > 0 ? info.charSize : (info.rangeMin + info.rangeMax) * 0.5f;
			return font;
		}

		/// <summary>
		/// The glyph sprite of a character, or null.
		/// </summary>
		public UISprite GetGlyph(char c)
		{
			if (info.atlasId == null)
			{
				return null;
			}
			UITextureAtlas atlas = UISystem.GetTextureAtlas(info.atlasId, false);
			return atlas != null ? atlas.FindSprite((info.glyphPrefix ?? "") + (int)c) : null;
		}
	}
}
