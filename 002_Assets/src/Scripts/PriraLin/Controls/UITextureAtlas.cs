/*
 * Builds a sprite atlas from JSON text, which comes either from a Resources TextAsset or straight
 * from a string. Each sprite starts as the blank 64x64 sprite, and every key of its JSON object is
 * written onto it by reflection. Sprites are kept in an array in file order and, when they have an
 * id, in a dictionary for lookup by id. The texture is loaded lazily from a resource path derived
 * from texturePath. Any parse failure is logged and gives a null atlas.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using UnityEngine;

namespace Priralin
{
	/// <summary>
	/// A sprite sheet. JSON form: {"texturePath":"Assets/Resources/Atlases/XTexture.png","sprites":[{"id":"a","minx":0,"miny":0,"maxx":1,"maxy":1,"originalWidth":64,...}]}
	/// where each sprite's keys are UISprite members. The art here is blank placeholders, so a sprite gives only its id
	/// and what differs from the blank 64x64 sprite (BlankSprite), e.g. {"id":"a","relativeCentre":true}; a sprite's
	/// points (geometryData) as {"points":[{"id":"deployPoint","x":0,"y":2.5,"z":0}]}.
	/// </summary>
	public class UITextureAtlas
	{
		/// <summary>
		/// Holds every parsed sprite, including those without an id; spritesById holds only sprites
		/// with an id, so the two can differ in count.
		/// </summary>
		public UISprite[] sprites;
		public string texturePath;
		public string textureResourcePath;

		Dictionary<string, UISprite> spritesById = new Dictionary<string, UISprite>();
		Texture _texture;

		public Texture texture
		{
			get
			{
				// The load is tried only when the texture is still null and a resource path
				// exists. A load that gives null or a non-Texture leaves _texture null, so the
				// next get tries again.
				if (_texture == null && textureResourcePath != null)
				{
					_texture = Resources.Load(textureResourcePath) as Texture;
				}
				return _texture;
			}
		}

		public UISprite FindSprite(string id)
		{
			UISprite s;
			if (id != null && spritesById.TryGetValue(id, out s))
			{
				return s;
			}
			return null;
		}

		public void GetBorders(string spriteId, ref UISprite.UITextureBorders borders)
		{
			UISprite s = FindSprite(spriteId);
			// The ref argument is always overwritten, with null when no sprite has that id.
			borders = s != null ? s.GetBorders() : null;
		}

		public static UITextureAtlas CreateFromResourcePath(string resourcePath)
		{
			TextAsset asset = Resources.Load(resourcePath) as TextAsset;
			// Resources.Load gives null both when nothing is at the path and when the asset is not
			// a TextAsset; the "as" cast folds both into the null return.
			if (asset == null)
			{
				return null;
			}
			return CreateFromJson(asset.text);
		}

		public static UITextureAtlas CreateFromJson(string json)
		{
			if (json == null)
			{
				return null;
			}
			// Catches any failure in the whole build, such as malformed JSON, a "sprites" value
			// that is not an array, or a value of the wrong kind in SetMember. One bad sprite
			// therefore loses the whole atlas.
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
				{
					JsonElement root = doc.RootElement;
					UITextureAtlas atlas = new UITextureAtlas();
					JsonElement e;
					// Without "texturePath", both paths stay null and the texture getter always
					// gives null.
					if (root.TryGetProperty("texturePath", out e))
					{
						atlas.texturePath = e.GetString();
						atlas.textureResourcePath = ToResourcePath(atlas.texturePath);
					}
					List<UISprite> list = new List<UISprite>();
					if (root.TryGetProperty("sprites", out e))
					{
						foreach (JsonElement se in e.EnumerateArray())
						{
							// Keys a sprite leaves out keep the blank sprite's values, so
							// {"id":"a"} is a full 64x64 sprite over the whole texture.
							UISprite sprite = BlankSprite();
							foreach (JsonProperty p in se.EnumerateObject())
							{
								SetMember(sprite, p.Name, p.Value);
							}
							list.Add(sprite);
							if (sprite.id != null)
							{
								// A repeated id replaces the earlier sprite here, though both stay
								// in the sprites array.
								atlas.spritesById[sprite.id] = sprite;
							}
						}
					}
					atlas.sprites = list.ToArray();
					return atlas;
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Unable to parse atlas json: " + ex.Message);
				return null;
			}
		}

		// The blank placeholder: the whole of a 64x64 texture.
		static UISprite BlankSprite()
		{
			UISprite sprite = new UISprite();
			sprite.minx = 0.0;
			sprite.miny = 0.0;
			sprite.maxx = 1.0;
			sprite.maxy = 1.0;
			sprite.originalWidth = 64;
			sprite.originalHeight = 64;
			sprite.originalTextureWidth = 64;
			sprite.originalTextureHeight = 64;
			return sprite;
		}

		/// <summary>
		/// Turns an asset path into the form Resources.Load takes, for example
		/// "Assets/Resources/Atlases/XTexture.png" gives "Atlases/XTexture". The prefix match is
		/// case-sensitive. A dot counts as an extension only after the last slash, so "A.b/C" stays
		/// whole; with no dot and no slash, -1 &gt; -1 fails and the path stays unchanged.
		/// </summary>
		static string ToResourcePath(string texturePath)
		{
			if (texturePath == null)
			{
				return null;
			}
			string p = texturePath;
			if (p.StartsWith("Assets/Resources/"))
			{
				p = p.Substring("Assets/Resources/".Length);
			}
			int dot = p.LastIndexOf('.');
			if (dot > p.LastIndexOf('/'))
			{
				p = p.Substring(0, dot);
			}
			return p;
		}

		static void SetMember(UISprite sprite, string name, JsonElement value)
		{
			Type memberType;
			// A public property wins over a field of the same name. Names matching neither are
			// skipped, and so is any member type not listed below.
			PropertyInfo prop = typeof(UISprite).GetProperty(name);
			FieldInfo field = prop == null ? typeof(UISprite).GetField(name) : null;
			if (prop != null)
			{
				memberType = prop.PropertyType;
			}
			else if (field != null)
			{
				memberType = field.FieldType;
			}
			else
			{
				return;
			}
			object v;
			if (memberType == typeof(string))
			{
				// A non-string JSON value gives its text, so 5 is stored as "5".
				v = value.ValueKind == JsonValueKind.String ? value.GetString() : value.ToString();
			}
			else if (memberType == typeof(int))
			{
				// Goes through double and truncates toward zero, so 2.9 becomes 2; a non-number
				// value throws, and that reaches the catch in CreateFromJson.
				v = (int)value.GetDouble();
			}
			else if (memberType == typeof(double))
			{
				v = value.GetDouble();
			}
			else if (memberType == typeof(float))
			{
				v = (float)value.GetDouble();
			}
			else if (memberType == typeof(bool))
			{
				v = value.GetBoolean();
			}
			else if (memberType == typeof(UISpriteGeometryData))
			{
				// IncludeFields lets the serializer fill public fields as well as properties from
				// the nested object.
				v = JsonSerializer.Deserialize<UISpriteGeometryData>(value.GetRawText(), new JsonSerializerOptions { IncludeFields = true });
			}
			else if (memberType == typeof(string[]))
			{
				List<string> l = new List<string>();
				foreach (JsonElement x in value.EnumerateArray())
				{
					// A JSON null element gives null in the array; any other non-string element
					// throws.
					l.Add(x.GetString());
				}
				v = l.ToArray();
			}
			else
			{
				return;
			}
			if (prop != null)
			{
				prop.SetValue(sprite, v, null);
			}
			else
			{
				field.SetValue(sprite, v);
			}
		}
	}
}
