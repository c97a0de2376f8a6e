using UnityEngine;

namespace Priralin
{
	/// <summary>
	/// A parsed UI xml: control templates, atlases, fonts and colours.
	/// </summary>
	public class UIConfig
	{
		public UIControlInfo[] controls;
		public UITextureAtlasInfo[] atlases;
		public UIFontInfo[] fonts;
		public UIColorInfo[] colors;

		public static UIConfig Load(TextAsset asset)
		{
			if (asset == null)
			{
				return null;
			}
			return UIConfigXMLReader.Load(asset.text);
		}

		public static UIConfig LoadFromXMLText(string xml)
		{
			return UIConfigXMLReader.Load(xml);
		}
	}
}
