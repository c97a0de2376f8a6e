/*
 * Draws a text string as glyph quads into its draw call's mesh. Draw strips the colour codes from
 * the text, picks a bitmap font sized to the font size, and calls DrawText once for an optional
 * uniform drop shadow and once for the coloured text. DrawText aligns each line within the render
 * rect and applies the codes at their character positions; AddQuad appends four vertices, four
 * colours, four UVs and six indices per glyph. Changing the text only marks the draw call changed,
 * so geometry is rebuilt on the draw call's schedule.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Priralin
{
	/// <summary>
	/// Text in a bitmap font (info.font, else the font "default"), with inline colour codes (#RRGGBBAA, #PUSH, #POP).
	/// Each character becomes a quad of its glyph sprite.
	/// </summary>
	public class UIControl_Label : UIControl_Drawable
	{
		string _text = string.Empty;

		public string text
		{
			get { return _text; }
			// Null becomes empty, and only a real change calls DrawCallChanged, so setting the
			// same text again costs no rebuild.
			set
			{
				string v = value ?? string.Empty;
				if (v != _text)
				{
					_text = v;
					DrawCallChanged();
				}
			}
		}

		public override void Init(UIControlInfo info)
		{
			base.Init(info);
			// A non-empty textId takes precedence over the literal text.
			text = info.textId != null && info.textId.Length > 0 ? UIText.Get(info.textId) : info.text;
		}

		float CalcFontSize()
		{
			// Defaults to 16; the value is passed by ref, so ReadEncodedDimension can replace it
			// with the encoded size.
			float size = 16f;
			if (info != null && info.fontSize != null)
			{
				ReadEncodedDimension(info.fontSize, GetParentRect(), true, ref size);
			}
			return size;
		}

		/// <summary>
		/// The glyph's width scaled to the target height, e.g. a 20x40 glyph at size 16 advances
		/// 20*16/40 = 8; without a usable glyph half the size is used.
		/// </summary>
		float Advance(UIBitmapFont font, char c, float size)
		{
			UISprite glyph = font != null ? font.GetGlyph(c) : null;
			if (glyph != null && glyph.originalHeight > 0)
			{
				return glyph.originalWidth * size / glyph.originalHeight;
			}
			return size * 0.5f;
		}

		public override void Draw(Texture texture, UIVEList<Vector3> vertices, UIVEList<Vector2> uvs, UIVEList<int> indices, UIVEList<Color> colors)
		{
			List<UIColorCode> codes = new List<UIColorCode>();
			string plain = UIColorCoding.Parse(_text, codes);
			// An empty or codes-only text emits no geometry at all.
			if (plain.Length == 0)
			{
				return;
			}
			float size = CalcFontSize();
			UIFont uiFont = UISystem.GetFont(info.font ?? "default");
			UIBitmapFont font = uiFont != null ? uiFont.GetBestSize(size) : null;
			Rect rect = ComputeRenderRect();
			Color baseColor = info.GetColor(Color.white);
			float z = CalcZOffset();

			// The shadow is emitted first, so its quads precede the main text's in the buffers,
			// and gets null codes so it stays one colour.
			if (info.dropShadow)
			{
				float sx = 1, sy = 1;
				string dso = info.dropShadowOffset;
				if (dso != null)
				{
					// "a,b" gives separate x and y offsets; a single value is used for both;
					// without the setting both are 1.
					string[] p = dso.Split(',');
					ReadEncodedDimension(p[0], GetParentRect(), false, ref sx);
					ReadEncodedDimension(p.Length > 1 ? p[1] : p[0], GetParentRect(), true, ref sy);
				}
				Rect shadowRect = new Rect(rect.x + sx, rect.y + sy, rect.width, rect.height);
				Color shadow = UIColorCoding.ParseColorString(info.dropShadowColor, Color.black);
				DrawText(plain, null, shadowRect, shadow, font, size, z, vertices, uvs, indices, colors);
			}
			DrawText(plain, codes, rect, baseColor, font, size, z, vertices, uvs, indices, colors);
		}

		void DrawText(string plain, List<UIColorCode> codes, Rect rect, Color baseColor, UIBitmapFont font, float size, float z,
			UIVEList<Vector3> vertices, UIVEList<Vector2> uvs, UIVEList<int> indices, UIVEList<Color> colors)
		{
			string align = info.textAlign != null ? info.textAlign.ToLowerInvariant() : "center";
			string[] lines = plain.Split('\n');
			float totalHeight = lines.Length * size;
			// Centred vertically by default, e.g. rect y 0, height 100, two lines at size 16 give
			// a block of 32 and y = 34.
			float y = rect.y + (rect.height - totalHeight) * 0.5f;
			if (align.Contains("top"))
			{
				y = rect.y;
			}
			else if (align.Contains("bottom"))
			{
				y = rect.yMax - totalHeight;
			}

			Color color = baseColor;
			Stack<Color> pushed = new Stack<Color>();
			int codeIndex = 0;
			int pos = 0;
			foreach (string line in lines)
			{
				float lineWidth = 0;
				bool rightToLeft = false;
				// A first pass measures the line and detects Arabic characters before any quad is
				// placed.
				foreach (char c in line)
				{
					lineWidth += Advance(font, c, size);
					rightToLeft |= UIArabicSupport.IsArabic(c);
				}
				float x = rect.x + (rect.width - lineWidth) * 0.5f;
				if (align.Contains("left"))
				{
					x = rect.x;
				}
				else if (align.Contains("right"))
				{
					x = rect.xMax - lineWidth;
				}
				// Right-to-left lines start at their right edge and step x back before each glyph.
				if (rightToLeft)
				{
					x += lineWidth;
				}
				foreach (char c in line)
				{
					// pos indexes the plain text, so every code whose position is at or before the
					// current character is applied before drawing it.
					while (codes != null && codeIndex < codes.Count && codes[codeIndex].position <= pos)
					{
						UIColorCode code = codes[codeIndex++];
						if (code.type == UIColorCode.ColorCodeType.SetColor)
						{
							color = code.color;
						}
						else if (code.type == UIColorCode.ColorCodeType.PushColor)
						{
							pushed.Push(color);
						}
						else if (pushed.Count > 0)
						{
							color = pushed.Pop();
						}
					}
					float advance = Advance(font, c, size);
					if (rightToLeft)
					{
						x -= advance;
					}
					UISprite glyph = font != null ? font.GetGlyph(c) : null;
					// Spaces advance x but produce no quad.
					if (c != ' ')
					{
						AddQuad(new Rect(x, y, advance, size), z, color, glyph != null ? glyph.GetUVs() : new Rect(0, 0, 0, 0), vertices, uvs, indices, colors);
					}
					if (!rightToLeft)
					{
						x += advance;
					}
					pos++;
				}
				// Accounts for the '\n' that Split removed, keeping pos aligned with code
				// positions.
				pos++;
				y += size;
			}
		}

		static void AddQuad(Rect r, float z, Color color, Rect tcs, UIVEList<Vector3> vertices, UIVEList<Vector2> uvs, UIVEList<int> indices, UIVEList<Color> colors)
		{
			// The rect is adjusted by UISystem.MakePixelPerfect before vertices are written; idx
			// is the first new vertex so indices point into this quad.
			r = UISystem.MakePixelPerfect(r);
			int idx = vertices.Count;
			vertices.Add(new Vector3(r.x, r.y, z));
			vertices.Add(new Vector3(r.xMax, r.y, z));
			vertices.Add(new Vector3(r.x, r.yMax, z));
			vertices.Add(new Vector3(r.xMax, r.yMax, z));
			for (int i = 0; i < 4; i++)
			{
				colors.Add(color);
			}
			// The V coordinate is flipped against y: vertices at r.y take tcs.yMax and those at
			// r.yMax take tcs.y.
			uvs.Add(new Vector2(tcs.x, tcs.yMax));
			uvs.Add(new Vector2(tcs.xMax, tcs.yMax));
			uvs.Add(new Vector2(tcs.x, tcs.y));
			uvs.Add(new Vector2(tcs.xMax, tcs.y));
			// Two triangles over corners 0-2-1 and 1-2-3; with idx 8 the indices are
			// 8,10,9,9,10,11.
			indices.Add(idx);
			indices.Add(idx + 2);
			indices.Add(idx + 1);
			indices.Add(idx + 1);
			indices.Add(idx + 2);
			indices.Add(idx + 3);
		}
	}
}
