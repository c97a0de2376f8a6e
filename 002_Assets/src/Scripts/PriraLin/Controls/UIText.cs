using System;
using System.Text;

namespace Priralin
{
	/// <summary>
	/// Localised texts: rows of the text spreadsheets are text ids, columns are language ids.
	/// Arguments replace {0}, {1}, ... in the text.
	/// </summary>
	public static class UIText
	{
		static Spreadsheet text;
		static Func<string> currentLanguageId;

		public static void Init(Spreadsheet textSpreadsheet, Func<string> currentLanguageIdFunc)
		{
			text = textSpreadsheet;
			currentLanguageId = currentLanguageIdFunc;
		}

		public static void LoadAdditionalText(Spreadsheet s)
		{
			if (s == null)
			{
				return;
			}
			text = text == null ? s : text.Merge(s);
		}

		public static string GetCurrentLanguage()
		{
			string id = currentLanguageId != null ? currentLanguageId() : null;
			return id ?? UISupportedLanguages.GetByIndex(0).languageId;
		}

		static string Lookup(string id, string languageId)
		{
			if (text == null || id == null)
			{
				return null;
			}
			string s = text.GetString(id, languageId);
			if (s == null)
			{
				s = text.GetString(id, UISupportedLanguages.GetByIndex(0).languageId);
			}
			return s;
		}

		public static bool HasText(string id)
		{
			return Lookup(id, GetCurrentLanguage()) != null;
		}

		/// <summary>
		/// The text in the given language (else in the default language; the id itself when there is no such text).
		/// </summary>
		public static string GetInLanguage(string id, string languageId)
		{
			string s = Lookup(id, languageId);
			return s != null ? s.Replace("\\n", "\n") : id;
		}

		public static string Get(string id, params object[] args)
		{
			string s = GetInLanguage(id, GetCurrentLanguage());
			if (s != null && args != null)
			{
				for (int i = 0; i < args.Length; i++)
				{
					s = s.Replace("{" + i + "}", args[i] != null ? args[i].ToString() : string.Empty);
				}
			}
			return s;
		}

		/// <summary>
		/// 1234567 → "1,234,567"
		/// </summary>
		public static string FormatNumber(long n)
		{
			string digits = Math.Abs(n).ToString();
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < digits.Length; i++)
			{
				if (i > 0 && (digits.Length - i) % 3 == 0)
				{
					sb.Append(',');
				}
				sb.Append(digits[i]);
			}
			return (n < 0 ? "-" : "") + sb.ToString();
		}

		/// <summary>
		/// "hh:mm:ss", with "Nd " in front when there are days; short leaves out the seconds when there are hours.
		/// </summary>
		public static string ToStandardTimeString(TimeSpan t, bool shortForm = false)
		{
			if (t < TimeSpan.Zero)
			{
				t = TimeSpan.Zero;
			}
			string days = t.Days > 0 ? t.Days + "d " : string.Empty;
			if (shortForm && (t.Days > 0 || t.Hours > 0))
			{
				return days + t.Hours.ToString("00") + ":" + t.Minutes.ToString("00");
			}
			return days + t.Hours.ToString("00") + ":" + t.Minutes.ToString("00") + ":" + t.Seconds.ToString("00");
		}

		/// <summary>
		/// "2d 3h 10m", the two largest units that are not zero ("45s" under a minute).
		/// </summary>
		public static string TimeSpanToUserFriendlyLongString(TimeSpan t)
		{
			if (t < TimeSpan.Zero)
			{
				t = TimeSpan.Zero;
			}
			int[] values = new int[] { t.Days, t.Hours, t.Minutes, t.Seconds };
			string[] units = new string[] { "d", "h", "m", "s" };
			StringBuilder sb = new StringBuilder();
			int shown = 0;
			for (int i = 0; i < values.Length && shown < 2; i++)
			{
				if (values[i] > 0 || (shown > 0) || i == values.Length - 1)
				{
					if (shown > 0)
					{
						sb.Append(' ');
					}
					sb.Append(values[i]).Append(units[i]);
					shown++;
				}
			}
			return sb.ToString();
		}

		public static string ConstrainToLengthWithEllipse(string s, int maxLength)
		{
			if (s == null || s.Length <= maxLength)
			{
				return s;
			}
			return s.Substring(0, Math.Max(0, maxLength - 3)) + "...";
		}
	}
}
