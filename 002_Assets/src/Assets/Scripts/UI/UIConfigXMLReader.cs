/*
 * Turns a UI description in XML into a UIConfig. Load strips comments, parses the text, and checks
 * that the root element is <ui>. It then finds four sections among the root's direct children:
 * atlases, fonts, controls and colors. Each element in a section becomes one object, and its
 * attributes are written by reflection, first to a public property with the attribute's name and
 * otherwise to a public field. A missing section, or a section in which any element fails, leaves
 * that UIConfig member null. Control elements nest, and they are read recursively into child
 * arrays.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using System;
using System.Globalization;
using System.Reflection;

namespace Priralin {
	public static class UIConfigXMLReader  {
		/// <summary>
		/// Null input is returned unchanged. Each pass cuts from the first "&lt;!--" through the
		/// first "--&gt;" and then searches the shortened string again, so several comments are
		/// removed one after another.
		/// </summary>
		public static String StripComments(String xml) {
			if (xml != null) {
				// Strip any html comments, as you cannot comment inside of an xml comment, which confuses the parser.
				string commentStart = "<!--";
				string commentEnd = "-->";
				int commentIndex = xml.IndexOf(commentStart);
				int commentEndIndex = xml.IndexOf(commentEnd);
				// The loop runs only while a "<!--" exists and the first "-->" comes after it. For
				// "a<!--x-->b", start is 1 and end is 6, so the result is "a" + "b" = "ab". If the
				// first "-->" lies before the first "<!--", the loop stops and leaves the rest of
				// the text as it is.
				while (commentEndIndex > commentIndex && commentIndex >=0) {
					xml = xml.Substring(0, commentIndex) + xml.Substring(commentEndIndex + commentEnd.Length);
					commentIndex = xml.IndexOf(commentStart);
					commentEndIndex = xml.IndexOf(commentEnd);
				}
			}
			return xml;
		}

		public static UIConfig Load(String xml) {
			XmlDocument doc = null;
			UIConfig config = new UIConfig();
			XmlReader reader = null;
			try {
				doc = new XmlDocument();
				// With no resolver, loading does not fetch external DTDs or entities named in the
				// XML.
				doc.XmlResolver = null;
				doc.LoadXml(StripComments(xml));
                XmlNode node = doc.DocumentElement;
                // Only the root's name is checked here. Sections are found by name, so the order
                // of the root's children does not matter.
                if (node.Name != "ui") {
                    Debug.LogError("Invalid XML: should start with <ui> tag.");
                    return null;
                }
                // The four sections are parsed independently. A null result from one section is
                // stored as is, and Load still returns the config.
                config.atlases = ParseProperties<UITextureAtlasInfo>("atlases", node);
                config.fonts = ParseUIFonts("fonts", node);
                config.controls = ParseUIControls(node);
                config.colors = ParseUIColors("colors", node);
			} catch {
				Debug.Log("An error happened parsing xml");
				return null;
			} finally {
				if (reader != null) reader.Close();
			}
            return config;
        }

		/// <summary>
		/// Each child of the &lt;fonts&gt; element becomes a UIFontInfo, and its own attributes
		/// fill the font. Only its "fontsize" children become UIBitmapFontInfo entries in sizes. A
		/// font without fontsize children gets an empty array.
		/// </summary>
		private static UIFontInfo[] ParseUIFonts(string nodeName, XmlNode node) {
			node = node.FirstChild;
            while (node != null && node.Name != nodeName) { node = node.NextSibling; }
            if (node == null) { return null; }

            List<UIFontInfo> fonts = new List<UIFontInfo>();
            node = node.FirstChild;
            while (node != null) {
                UIFontInfo font = new UIFontInfo();
                fonts.Add(font);
                // The object is added to the list before its attributes are read. On failure the
                // method returns null, so no partly read entry escapes.
                if (!DeserializeProperties(node, font)) {
                    Debug.LogError("Error parsing xml: " + node.InnerXml);
                    return null;
                }
                List<UIBitmapFontInfo> fontSizes = new List<UIBitmapFontInfo>();
                XmlNode child = node.FirstChild;
                while (child != null) {
                    // Children named anything other than "fontsize" are skipped silently, not
                    // reported.
                    if (child.Name != "fontsize") { child = child.NextSibling; continue; }
                    UIBitmapFontInfo fontInfo = new UIBitmapFontInfo();
                    if (!DeserializeProperties(child, fontInfo)) {
                        Debug.LogError("Error parsing xml: " + child.InnerXml);
                        return null;
                    }
                    fontSizes.Add(fontInfo);
                    child = child.NextSibling;
                }

                font.sizes = fontSizes.ToArray();

                node = node.NextSibling;
            }

            return fonts.ToArray();
		}

		/// <summary>
		/// Reads the &lt;colors&gt; section with the same pattern as ParseProperties. Each child
		/// element becomes one UIColorInfo, and the first element that fails discards the whole
		/// section.
		/// </summary>
		private static UIColorInfo[] ParseUIColors(String nodeName, XmlNode node) {
			node = node.FirstChild;
			while (node != null && node.Name != nodeName) { node = node.NextSibling; }
			if (node == null) { return null; }
			
			List<UIColorInfo> colors = new List<UIColorInfo>();
			node = node.FirstChild;
			while (node != null) {
				UIColorInfo color = new UIColorInfo();
				colors.Add(color);
				if (!DeserializeProperties(node, color)) {
					Debug.LogError("Error parsing xml: " + node.InnerXml);
					return null;
				}
				node = node.NextSibling;
			}
			
			return colors.ToArray();
		}

		/// <summary>
		/// Generic reader used for the atlases section. T must have a parameterless constructor,
		/// because one instance is created per child element before its attributes are applied.
		/// </summary>
		private static T[] ParseProperties<T> (String nodeName, XmlNode node) where T: new() {
			node = node.FirstChild;
			while (node != null && node.Name != nodeName) { node = node.NextSibling; }
			if (node == null) { return null; }
			
			List<T> list = new List<T>();
			node = node.FirstChild;
			while (node != null) {
				T o = new T();
				list.Add(o);
				if (!DeserializeProperties(node, o)) {
					Debug.LogError("Error parsing xml: " + node.InnerXml);
					return null;
				}
				node = node.NextSibling;
			}
			return list.ToArray();
		}

		/// <summary>
		/// Each direct child of &lt;controls&gt; becomes a top-level UIControlInfo. Its subtree is
		/// read recursively. A failure anywhere in the subtree returns null for all controls.
		/// </summary>
		private static UIControlInfo[] ParseUIControls(XmlNode node) {
            node = node.FirstChild;
            while (node != null && node.Name != "controls") { node = node.NextSibling; }
            if (node != null) {
                if (node.Name != "controls") { Debug.LogError("Error parsing xml."); return null; }
                List<UIControlInfo> controls = new List<UIControlInfo>();
                node = node.FirstChild;
                while (node != null) {
                    UIControlInfo info = new UIControlInfo();
                    controls.Add(info);
                    if (!ReadUIControlInfoXmlFromNode(node, info)) {
                        return null;
                    }
                    node = node.NextSibling;
                }
                return controls.ToArray();
            }
			return null;
		}

        // this function looks for a (public) Property of the object with the attribute name
        // and assigns it the attribute value
        // Supports string, int, float, bool and Vector4 attribute types.
        private static bool SetObjectPropertyFromAttribute(System.Object o, XmlAttribute xmlAttribute) {
            // A return of false here only means that no public property has the attribute's name.
            // DeserializeProperties then tries a field with that name instead.
            Type t = o.GetType();
            PropertyInfo prop = t.GetProperty(xmlAttribute.Name);

            if (prop == null) {
                return false;
            }

            Type propType = prop.PropertyType;
            if (propType == typeof(string)) {
                try { prop.SetValue(o, xmlAttribute.Value, null); } catch (Exception e) {
                    Debug.LogError(e.ToString());
                    return false;
                }
            }
            if (propType == typeof(int)) {
                int val = 0;
                if (Int32.TryParse(xmlAttribute.Value, out val)) {
                    try { prop.SetValue(o, val, null); } catch (Exception e) {
                        Debug.LogError(e.ToString());
                        return false;
                    }
                } else {
                    Debug.LogError("Error parsing integer property " + xmlAttribute.Name);
                    return false;
                }
            }
            if (propType == typeof(float)) {
                float val = 0f;
                // InvariantCulture makes "1.5" parse the same way on any system locale.
                // AllowThousands also accepts "1,000.5".
                if (float.TryParse(xmlAttribute.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val)) {
                    try { prop.SetValue(o, val, null); } catch (Exception e) {
                        Debug.LogError(e.ToString());
                        return false;
                    }
                } else {
                    Debug.LogError("Error parsing float property " + xmlAttribute.Name);
                    return false;
                }
            }
            if (propType == typeof(bool)) {
                bool val = false;
                // bool.TryParse accepts "true" and "false" in any letter case. Values such as "1"
                // or "yes" fail.
                if (bool.TryParse(xmlAttribute.Value, out val)) {
                    try { prop.SetValue(o, val, null); } catch (Exception e) {
                        Debug.LogError(e.ToString());
                        return false;
                    }
                } else {
                    Debug.LogError("Error parsing bool property " + xmlAttribute.Name);
                    return false;
                }
            }
            if (propType == typeof(Vector4)) {
                // The value is split on commas before parsing, so a component cannot contain a
                // thousands separator. For example, "0,0,1,1" gives Vector4(0, 0, 1, 1), while
                // "1,000,0,0,0" splits into five parts and fails.
                string[] splitDims = xmlAttribute.Value.Split(',');
                if (splitDims.Length == 4) {
                    float[] fVals = new float[4];
                    if (float.TryParse(splitDims[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fVals[0]) &&
                        float.TryParse(splitDims[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fVals[1]) &&
                        float.TryParse(splitDims[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fVals[2]) &&
                        float.TryParse(splitDims[3], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fVals[3])) {
                        prop.SetValue(o, new Vector4(fVals[0], fVals[1], fVals[2], fVals[3]), null);
                        return true;
                    }
                }
                Debug.LogError("Error parsing Vector4 property " + xmlAttribute.Name);
                return false;
            }

            // Properties of any type other than these five are left unset, and the attribute still
            // counts as handled.
            return true;
        }

        /// <summary>
        /// This is the fallback for attributes that match no property. It handles string, int,
        /// float and bool fields but not Vector4. Fields of other types are left unset, and the
        /// method still returns true.
        /// </summary>
        private static bool SetObjectFieldFromAttribute(System.Object o, XmlAttribute xmlAttribute) {
			Type t = o.GetType();
			FieldInfo field = t.GetField(xmlAttribute.Name);
            if (field == null) {
                Debug.LogError("Invalid xml attribute: " + xmlAttribute.Name);
                return false;
            }
			Type fieldType = field.FieldType;
			if (fieldType == typeof(string)) {
				try { field.SetValue(o, xmlAttribute.Value); } catch (Exception e) {
					Debug.LogError(e.ToString());
					return false;
				}
			}
			if (fieldType == typeof(int)) {
				int val = 0;
				if (Int32.TryParse(xmlAttribute.Value, out val)) {
				    try { field.SetValue(o, val); } catch (Exception e) {
						Debug.LogError(e.ToString());
						return false;
					}
				} else {
					Debug.LogError("Error parsing integer property " + xmlAttribute.Name);
					return false;
				}
			}
			if (fieldType == typeof(float)) {
				float val = 0f;
				if (float.TryParse(xmlAttribute.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val)) {
					try { field.SetValue(o, val); } catch (Exception e) {
						Debug.LogError(e.ToString());
						return false;
					}
				} else {
					Debug.LogError("Error parsing float property " + xmlAttribute.Name);
					return false;
				}
			}
			if (fieldType == typeof(bool)) {
				bool val = false;
				if (bool.TryParse(xmlAttribute.Value, out val)) {
					try { field.SetValue(o, val); } catch (Exception e) {
						Debug.LogError(e.ToString());
						return false;
					}
				} else {
					Debug.LogError("Error parsing bool property " + xmlAttribute.Name);
					return false;
				}
			}

            return true;
		}

		/// <summary>
		/// Each attribute is tried as a property, then as a field. The first attribute that matches
		/// neither, or whose value does not parse, stops the object with false. The attributes
		/// already written stay set on it.
		/// </summary>
		private static bool DeserializeProperties(XmlNode node, System.Object o) {
			XmlAttributeCollection attributes = node.Attributes;
			foreach (XmlAttribute att in attributes) {
				if (!SetObjectPropertyFromAttribute(o, att)) {
                    if (!SetObjectFieldFromAttribute(o, att)) {
                        Debug.LogError("Invalid xml attribute: " + att.Name);
                        return false;
                    }
                }
			}
			return true;
		}

        /// <summary>
        /// The element's tag name becomes the control's type, and every child element is read as a
        /// nested control, to any depth. A failure at some depth returns false up the chain, and
        /// each level logs the inner XML of the child that failed.
        /// </summary>
        private static bool ReadUIControlInfoXmlFromNode(XmlNode node, UIControlInfo info) {
            info.type = node.Name;
            if (!DeserializeProperties(node,info)) { return false; }
            List<UIControlInfo> children = new List<UIControlInfo>();
            node = node.FirstChild;
            while (node != null) {
                UIControlInfo child = new UIControlInfo();
                children.Add(child);
                if (!ReadUIControlInfoXmlFromNode(node, child)) {
                    Debug.LogError("Error parsing XML: " + node.InnerXml);
                    return false;
                }
                node = node.NextSibling;
            }
            // children is assigned only when at least one child exists. A leaf control keeps
            // whatever value UIControlInfo gives children by default.
            if (children.Count != 0) {
                info.children = children.ToArray();
            }
            return true;
        }
	}
}
