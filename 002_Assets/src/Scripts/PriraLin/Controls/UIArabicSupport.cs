namespace Priralin
{
	public static class UIArabicSupport
	{
		/// <summary>
		/// True for letters of the Arabic blocks (Arabic, Arabic Supplement, presentation forms), which are written right to left.
		/// </summary>
		public static bool IsArabic(char c)
		{
			return (c >= '\u0600' && c <= '\u06FF') || (c >= '\u0750' && c <= '\u077F') || (c >= '\uFB50' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF');
		}
	}
}
