/*
 * Layout values live in a dictionary keyed by property name. Each getter walks this info and then
 * its baseInfo chain, and the first level that holds the key wins. So a derived info changes only
 * what it sets, and every other value comes from its templates. Children merge the same way: the
 * base's merged children, minus the ones marked to ignore, then this info's own. Colour is stored
 * twice, as a parsed Color and as its string, so GetColor avoids parsing again while the string
 * form still reads back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Priralin
{
	/// <summary>
	/// Layout/appearance record of a control, read from the UI xml (attribute name = property name).
	/// Values that are not set fall back to baseInfo (the template this info derives from).
	/// </summary>
	public class UIControlInfo
	{
		/// <summary>The active alt_setup name: "landscape" or "portrait" (kept by UISystem.Update)</summary>
		public static string deviceOrientation = Screen.width >= Screen.height ? "landscape" : "portrait";
		public static Func<string, float> zOffsetFunc = null;

		/// <summary>
		/// Holds only the attributes set on this level. A key that is present with a null value
		/// still counts as set.
		/// </summary>
		Dictionary<string, object> values = new Dictionary<string, object>();
		/// <summary>
		/// Matched by reference against the base's merged children. It never filters this level's
		/// own children.
		/// </summary>
		List<UIControlInfo> childrenToIgnore;
		string _type;

		public UIControlInfo baseInfo { get; set; }
		public UIControlInfo[] children { get; set; }

		public string type
		{
			// When a base exists, its type wins even if _type was set on this level.
			get { return baseInfo != null ? baseInfo.type : _type; }
			set { _type = value; }
		}

		/// <summary>
		/// CallerMemberName makes the key the calling property's name. An int setter stores a boxed
		/// int, and the int getter unboxes that same type.
		/// </summary>
		T Get<T>(T defaultValue, [CallerMemberName] string name = null)
		{
			for (UIControlInfo i = this; i != null; i = i.baseInfo)
			{
				object v;
				// The search stops at the first level that has the key, even if its value is null.
				// So setting a string to null hides the base's value.
				if (i.values.TryGetValue(name, out v))
				{
					return (T)v;
				}
			}
			return defaultValue;
		}

		void Set(object value, [CallerMemberName] string name = null)
		{
			values[name] = value;
		}

		/// <summary>
		/// A null id (alt setup copies set it so) is the base's id; other values set to null stay cleared.
		/// </summary>
		public string id
		{
			get
			{
				object own;
				values.TryGetValue("id", out own);
				return (string)own ?? (baseInfo != null ? baseInfo.id : null);
			}
			set { Set(value); }
		}
		public string metadata { get { return Get<string>(null); } set { Set(value); } }
		/// <summary>
		/// Names of UIControlHandler classes created on the control, separated by commas or spaces;
		/// a template's handlers come first, then the ones the deriving info adds.
		/// </summary>
		public string handlers
		{
			get
			{
				object own;
				values.TryGetValue("handlers", out own);
				string inherited = baseInfo != null ? baseInfo.handlers : null;
				// If either side is missing, the other is used as it is. Both present gives base
				// "A" plus own "B" -> "A,B". Setting own to null cannot remove the inherited
				// handlers.
				if (inherited == null || own == null)
				{
					return inherited ?? (string)own;
				}
				return inherited + "," + own;
			}
			set { Set(value); }
		}
		public string text { get { return Get<string>(null); } set { Set(value); } }
		public string textId { get { return Get<string>(null); } set { Set(value); } }
		public string align { get { return Get<string>(null); } set { Set(value); } }
		public string offset { get { return Get<string>(null); } set { Set(value); } }
		public string size { get { return Get<string>(null); } set { Set(value); } }
		public string width { get { return Get<string>(null); } set { Set(value); } }
		public string height { get { return Get<string>(null); } set { Set(value); } }
		public string maxWidth { get { return Get<string>(null); } set { Set(value); } }
		public string maxHeight { get { return Get<string>(null); } set { Set(value); } }
		public string minWidth { get { return Get<string>(null); } set { Set(value); } }
		public string maxSize { get { return Get<string>(null); } set { Set(value); } }
		public string sizeDeduction { get { return Get<string>(null); } set { Set(value); } }
		public string borderSize { get { return Get<string>(null); } set { Set(value); } }
		public string spriteId { get { return Get<string>(null); } set { Set(value); } }
		public string atlasId { get { return Get<string>(null); } set { Set(value); } }
		public string materialPath { get { return Get<string>(null); } set { Set(value); } }
		public string customTexture { get { return Get<string>(null); } set { Set(value); } }
		public string url { get { return Get<string>(null); } set { Set(value); } }
		public string forceShader { get { return Get<string>(null); } set { Set(value); } }
		public string resourcePath { get { return Get<string>(null); } set { Set(value); } }
		public string textAlign { get { return Get<string>(null); } set { Set(value); } }
		public string font { get { return Get<string>(null); } set { Set(value); } }
		public string fontSize { get { return Get<string>(null); } set { Set(value); } }
		/// <summary>
		/// Drops any cached Color, so GetColor parses the new string instead of returning a stale
		/// SetColor value.
		/// </summary>
		public string color { get { return Get<string>(null); } set { Set(value); values.Remove("colorValue"); } }
		public string dropShadowColor { get { return Get<string>(null); } set { Set(value); } }
		public string dropShadowOffset { get { return Get<string>(null); } set { Set(value); } }
		public string zOffsetId { get { return Get<string>(null); } set { Set(value); } }
		public string allowedDragOutDirections { get { return Get<string>(null); } set { Set(value); } }
		public string axis { get { return Get<string>(null); } set { Set(value); } }
		public string normalControlId { get { return Get<string>(null); } set { Set(value); } }
		public string downControlId { get { return Get<string>(null); } set { Set(value); } }
		public string disabledControlId { get { return Get<string>(null); } set { Set(value); } }

		public float zOffset { get { return Get(0f); } set { Set(value); } }
		public float sortOrder { get { return Get(0f); } set { Set(value); } }
		public float momentumFactor { get { return Get(0.9f); } set { Set(value); } }
		public int interactionPriority { get { return Get(0); } set { Set(value); } }

		public bool visible { get { return Get(true); } set { Set(value); } }
		public bool updateChildren { get { return Get(true); } set { Set(value); } }
		public bool sortChildren { get { return Get(false); } set { Set(value); } }
		public bool fitChildren { get { return Get(false); } set { Set(value); } }
		public bool keepWithinView { get { return Get(false); } set { Set(value); } }
		public bool fitToParentWidth { get { return Get(false); } set { Set(value); } }
		public bool preserveAspect { get { return Get(false); } set { Set(value); } }
		public bool preserveSpriteDimensions { get { return Get(false); } set { Set(value); } }
		public bool autoAlignWithParent { get { return Get(false); } set { Set(value); } }
		public bool useWholeTexture { get { return Get(false); } set { Set(value); } }
		public bool flipUVsHorizontally { get { return Get(false); } set { Set(value); } }
		public bool flipUVsVertically { get { return Get(false); } set { Set(value); } }
		public bool noCentralRectangle { get { return Get(false); } set { Set(value); } }
		public bool dropShadow { get { return Get(false); } set { Set(value); } }
		public bool enableClipping { get { return Get(false); } set { Set(value); } }
		public bool updateTransform { get { return Get(true); } set { Set(value); } }
		public bool autoRepeat { get { return Get(false); } set { Set(value); } }
		public bool incrementalAutoRepeat { get { return Get(false); } set { Set(value); } }
		public bool scrollSensitive { get { return Get(false); } set { Set(value); } }
		public bool allowOnlyOneButtonDown { get { return Get(false); } set { Set(value); } }
		public bool alwaysAllowScrolling { get { return Get(false); } set { Set(value); } }

		public Vector4 innerUVs { get { return Get(Vector4.zero); } set { Set(value); } }
		/// <summary>
		/// innerUVs returns Vector4.zero both when unset and when set to zero. Only the presence of
		/// the key along the chain tells these apart.
		/// </summary>
		public bool hasInnerUVs
		{
			get
			{
				for (UIControlInfo i = this; i != null; i = i.baseInfo)
				{
					if (i.values.ContainsKey("innerUVs"))
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Recurses to the root template, so a deeper chain merges at each level. Each call builds
		/// a new list.
		/// </summary>
		List<UIControlInfo> CombinedChildren()
		{
			List<UIControlInfo> result = baseInfo != null ? baseInfo.CombinedChildren() : new List<UIControlInfo>();
			if (childrenToIgnore != null)
			{
				// Runs before this level's children are appended, so only inherited entries can be
				// removed.
				result.RemoveAll(c => childrenToIgnore.Contains(c));
			}
			if (children != null)
			{
				result.AddRange(children);
			}
			return result;
		}

		public int combinedChildrenCount
		{
			// Rebuilds the whole merged list on every access, and so does GetCombinedChild. A loop
			// that indexes children this way merges again on each step.
			get { return CombinedChildren().Count; }
		}

		public UIControlInfo GetCombinedChild(int i)
		{
			return CombinedChildren()[i];
		}

		public UIControlInfo FindCombinedChild(string id)
		{
			if (id == null)
			{
				return null;
			}
			List<UIControlInfo> all = CombinedChildren();
			// Searches from the end, so a child added by a deriving info shadows a base child with
			// the same id. A null id returns null rather than matching children with no id.
			for (int i = all.Count - 1; i >= 0; i--)
			{
				if (all[i].id == id)
				{
					return all[i];
				}
			}
			return null;
		}

		public void AddChildToIgnore(UIControlInfo baseChild)
		{
			if (childrenToIgnore == null)
			{
				childrenToIgnore = new List<UIControlInfo>();
			}
			childrenToIgnore.Add(baseChild);
		}

		/// <summary>
		/// Copy of the attribute values set on this info (used for alt_setups).
		/// </summary>
		public UIControlInfo SpecialCopy()
		{
			UIControlInfo copy = new UIControlInfo();
			// A shallow copy: the values, baseInfo and the children array are shared with the
			// original. Only childrenToIgnore gets a list of its own, so ignores added to the copy
			// leave the original as it was.
			foreach (KeyValuePair<string, object> kv in values)
			{
				copy.values[kv.Key] = kv.Value;
			}
			copy._type = _type;
			copy.baseInfo = baseInfo;
			copy.children = children;
			copy.childrenToIgnore = childrenToIgnore != null ? new List<UIControlInfo>(childrenToIgnore) : null;
			return copy;
		}

		/// <summary>
		/// Appends the names of the alt setups that are active now.
		/// </summary>
		public void GetAltSetups(ref List<string> names)
		{
			if (names == null)
			{
				names = new List<string>();
			}
			// Only the current orientation is ever added. Ties (width == height) count as
			// landscape, because of the static initializer.
			if (deviceOrientation != null)
			{
				names.Add(deviceOrientation);
			}
		}

		public Color GetColor()
		{
			return GetColor(Color.white);
		}

		public Color GetColor(Color defaultColor)
		{
			// At each level the cached Color is checked before the string. A level that has only
			// "color", from the xml or the color setter, is parsed with defaultColor as the
			// fallback.
			for (UIControlInfo i = this; i != null; i = i.baseInfo)
			{
				object v;
				if (i.values.TryGetValue("colorValue", out v))
				{
					return (Color)v;
				}
				if (i.values.TryGetValue("color", out v))
				{
					return UIColorCoding.ParseColorString((string)v, defaultColor);
				}
			}
			return defaultColor;
		}

		public void SetColor(Color c)
		{
			// Stores 0-255 components so the string parses back. For example, Color(1, 0, 0, 0.35)
			// becomes "255,0,0,89.25"; any part above 1 makes ParseColorString scale by 1/255,
			// which restores 0.35.
			values["color"] = c.r * 255f + "," + c.g * 255f + "," + c.b * 255f + "," + c.a * 255f;
			values["colorValue"] = c;
		}
	}
}
