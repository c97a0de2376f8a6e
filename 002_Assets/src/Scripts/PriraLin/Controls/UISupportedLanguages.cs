namespace Priralin
{
	public class UISupportedLanguage
	{
		/// <summary>Column title of the language in the text spreadsheets</summary>
		public string languageId;
		/// <summary>Text id of the language's name</summary>
		public string niceNameId;

		public UISupportedLanguage(string languageId, string niceNameId)
		{
			this.languageId = languageId;
			this.niceNameId = niceNameId;
		}
	}

	/// <summary>
	/// The languages of the game's texts; the first one is the default.
	/// </summary>
	public static class UISupportedLanguages
	{
		static readonly UISupportedLanguage[] languages = new UISupportedLanguage[]
		{
			new UISupportedLanguage("en", "language_english"),
			new UISupportedLanguage("pt", "language_portuguese"),
			new UISupportedLanguage("es", "language_spanish"),
			new UISupportedLanguage("de", "language_german"),
			new UISupportedLanguage("fr", "language_french"),
			new UISupportedLanguage("ru", "language_russian"),
			new UISupportedLanguage("it", "language_italian"),
			new UISupportedLanguage("pl", "language_polish"),
			new UISupportedLanguage("ar", "language_arabic"),
			new UISupportedLanguage("fa", "language_persian"),
		};

		public static int count
		{
			get { return languages.Length; }
		}

		public static UISupportedLanguage GetByIndex(int i)
		{
			return languages[i];
		}

		/// <summary>
		/// Index of the language with that nice name id, or -1.
		/// </summary>
		public static int GetLanguageIndex(string niceNameId)
		{
			for (int i = 0; i < languages.Length; i++)
			{
				if (languages[i].niceNameId == niceNameId)
				{
					return i;
				}
			}
			return -1;
		}
	}
}
