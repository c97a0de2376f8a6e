using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Priralin
{
	/// <summary>
	/// Inline colour codes in texts: #RRGGBBAA sets the colour, #PUSH saves it and #POP restores it; #WFIRST (chat names) is left out.
	/// </summary>
	public static class UIColorCoding
	{
		static bool IsHex(char c)
		{
			return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
		}

		static bool IsColorCodeAt(string s, int i)
		{
			if (i + 9 > s.Length || s[i] != '#')
			{
				return false;
			}
			for (int j = 1; j < 9; j++)
			{
				if (!IsHex(s[i + j]))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Removes the #RRGGBBAA codes (not #PUSH/#POP).
		/// </summary>
		public static string StripColorCodes(string s)
		{
			if (s == null)
			{
				return null;
			}
			System.Text.StringBuilder sb = new System.Text.StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				if (IsColorCodeAt(s, i))
				{
					i += 8;
					continue;
				}
				sb.Append(s[i]);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Removes a colour code that is still being typed at the end of the string.
		/// </summary>
		public static string StripUnfinishedColorCodeFromEnding(string s)
		{
			if (s == null)
			{
				return null;
			}
			int hash = s.LastIndexOf('#');
			if (hash >= 0 && s.Length - hash < 9)
			{
				for (int j = hash + 1; j < s.Length; j++)
				{
					if (!IsHex(s[j]))
					{
						return s;
					}
				}
				return s.Substring(0, hash);
			}
			return s;
		}

		/// <summary>
		/// "#RRGGBBAA", "RRGGBB(AA)", "r,g,b(,a)" (0-255, or 0-1 floats) or a registered colour id.
		/// </summary>
		public static Color ParseColorString(string s, Color defaultColor)
		{
			if (s == null)
			{
				return defaultColor;
			}
			s = s.Trim();
			if (s.Length == 0)
			{
				return defaultColor;
			}
			if (UISystem.HasRegisteredColor(s))
			{
				return UISystem.GetRegisteredColor(s);
			}
			if (s.IndexOf(',') >= 0)
			{
				string[] parts = s.Split(',');
				if (parts.Length < 3)
				{
					return defaultColor;
				}
				float[] v = new float[] { 0, 0, 0, -1 };
				bool over1 = false;
				for (int i = 0; i < parts.Length && i < 4; i++)
				{
					if (!float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
					{
						return defaultColor;
					}
					over1 |= v[i] > 1f;
				}
				float scale = over1 ? 1f / 255f : 1f;
				return new Color(v[0] * scale, v[1] * scale, v[2] * scale, v[3] < 0 ? 1f : v[3] * scale);
			}
			if (s[0] == '#')
			{
				s = s.Substring(1);
			}
			if (s.Length == 6)
			{
				s += "FF";
			}
			if (s.Length == 8)
			{
				for (int i = 0; i < 8; i++)
				{
					if (!IsHex(s[i]))
					{
						return defaultColor;
					}
				}
				return Convert(s);
			}
			return defaultColor;
		}

		/// <summary>
		/// Converts "RRGGBBAA" (no '#').
		/// </summary>
		public static Color Convert(string hex)
		{
			if (hex.Length == 6)
			{
				hex += "FF";
			}
			byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
			byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
			byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
			byte a = byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber);
			return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
		}

		/// <summary>
		/// Splits a coded text into its plain characters and the colour codes at their positions in the plain text.
		/// </summary>
		public static string Parse(string s, List<UIColorCode> codes)
		{
			if (s == null)
			{
				return string.Empty;
			}
			System.Text.StringBuilder sb = new System.Text.StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				if (IsColorCodeAt(s, i))
				{
					codes.Add(new UIColorCode { position = sb.Length, color = Convert(s.Substring(i + 1, 8)), type = UIColorCode.ColorCodeType.SetColor });
					i += 8;
				}
				else if (string.CompareOrdinal(s, i, "#PUSH", 0, 5) == 0)
				{
					codes.Add(new UIColorCode { position = sb.Length, type = UIColorCode.ColorCodeType.PushColor });
					i += 4;
				}
				else if (string.CompareOrdinal(s, i, "#POP", 0, 4) == 0)
				{
					codes.Add(new UIColorCode { position = sb.Length, type = UIColorCode.ColorCodeType.PopColor });
					i += 3;
				}
				else if (string.CompareOrdinal(s, i, "#WFIRST", 0, 7) == 0)
				{
					i += 6; // a code, not text; it sets no colour (the codes after it do)
				}
				else
				{
					sb.Append(s[i]);
				}
			}
			return sb.ToString();
		}
	}
}
