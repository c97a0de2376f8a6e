/*
 * Reads config text into a string dictionary, one "name value" pair per line, with $ starting a
 * comment. ConfigFileContents wraps that dictionary and turns its entries into ints, floats,
 * bools, strings and colors. The string-based getters expand %name% references to other entries
 * through PreprocessEntry, and %% stands for a literal percent sign. ParseString fills new
 * contents or merges into existing ones, where a repeated name overwrites the earlier value.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

namespace Priralin
{
	public class ConfigFileContents
	{
		/// <summary>
		/// Held by reference, so parsing with addTo writes straight into this dictionary.
		/// </summary>
		public Dictionary<string,string> dictionary;
		public ConfigFileContents(Dictionary<string,string> d)
		{
			dictionary = d;
		}
		
		public bool ContainsKey(string key)
		{
			if(key != null && dictionary != null && dictionary.ContainsKey(key))
			{
				return true;
			}
			return false;
		}
		
		//if the key isn't found in the contents, you'll get back zero by default
		public int GetInt(string key)
		{
			return GetInt(key, 0);
		}
		
		public int GetInt(string key, int defaultValue)
		{
			int value = defaultValue;
			if(ContainsKey(key))
			{
				// TryParse sets the out value to 0 when the text doesn't parse, so a present but
				// malformed entry yields 0, not defaultValue.
				int.TryParse(PreprocessEntry(key), out value);
			}
			return value;
		}
		
		public bool GetBool(string key)
		{
			return GetBool(key, false);
		}
		
		public bool GetBool(string key, bool defaultValue)
		{
			bool value = defaultValue;
			if(ContainsKey(key))
			{
				// As with GetInt, an entry such as "yes" doesn't parse and yields false.
				bool.TryParse(PreprocessEntry(key), out value);
			}
			return value;
		}
		
		public float GetFloat(string key)
		{
			return GetFloat(key, 0.0f);
		}
		
		public float GetFloat(string key, float defaultValue)
		{
			float value = defaultValue;
			if(ContainsKey(key))
			{
				// Invariant culture is used, so "1,234.5" reads as 1234.5 whatever the system
				// locale.
				float.TryParse(PreprocessEntry(key), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
			}
			return value;
		}
		
		public float GetFloat_Override(string key, int over)
		{
			return GetFloat_Override(key, over, 0f);
		}

		public float GetFloat_Override(string key, int over, float defaultValue)
		{
			float value = defaultValue;
			// For key "speed" and over 2, "speed_2" wins over "speed" when both exist; these
			// Override reads skip % substitution.
			string key2 = key + "_" + over;
			if(ContainsKey(key2))
			{
				float.TryParse(dictionary[key2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
			}
			else if(ContainsKey(key))
			{
				float.TryParse(dictionary[key], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
			}
			return value;
		}

		public int GetInt_Override(string key, int over)
		{
			return GetInt_Override(key, over, 0);
		}
		
		public int GetInt_Override(string key, int over, int defaultValue)
		{
			int value = defaultValue;
			string key2 = key + "_" + over;
			if(ContainsKey(key2))
			{
				int.TryParse(dictionary[key2], out value);
			}
			else if(ContainsKey(key))
			{
				int.TryParse(dictionary[key], out value);
			}
			return value;
		}

		public string GetString(string key)
		{
			return GetString(key, string.Empty);
		}
		
		public string GetString(string key, string defaultValue)
		{
			if(ContainsKey(key))
			{
				return PreprocessEntry(key);
			}
			return defaultValue;
		}
		
		public int CountItems(string name)
		{
			int count = 0;
			// Counts name0, name1 and so on up to the first gap: with item0, item1 and item3 it
			// returns 2.
			while(ContainsKey(name + count))
			{
				count++;
			}
			return count;
		}
		
		private string PreprocessEntry(string key)
		{
			if(ContainsKey(key))
			{
				string s = dictionary[key];
				string newS = string.Empty;
				// Trace "50%% off %who%" with who=Bob: "50" is kept, %% becomes "%", " off " is
				// kept, and %who% is replaced via GetString, giving "50% off Bob".
				int idx = s.IndexOf('%');
				while(idx != -1)
				{
					//cut off the current string, it's fine
					newS += s.Substring(0, idx);
					s = s.Substring(idx+1); //knock off the %
					
					//we have a %%, which means we care about second %, just a % char
					if(s.Length > 0 && s[0] == '%')
					{
						newS += "%";
						s = s.Substring(1);
					}
					else //otherwise we're looking for the end of the string
					{
						int key2_idx = s.IndexOf('%');
						if(key2_idx == -1)
						{
							// A lone % is kept as-is and the rest of the text still follows it, so
							// "5% off" stays "5% off".
							Debug.LogWarning("Invalid syntax in config file: " + dictionary[key] + ". Correct syntax for the % character is %%.");
							newS += "%";
						}
						else
						{
							string key2 = s.Substring(0, key2_idx);
							s = s.Substring(key2_idx+1);
							// The recursion also expands references inside the referenced entry;
							// an unknown name gives an empty string.
							key2 = GetString(key2);
							
							newS += key2;
						}
					}
					idx = s.IndexOf('%');
				}
				s = newS + s;
				
				return s;
			}
			return null;
		}
		
		public Color GetColor(string key, Color defaultColor)
		{
			if(ContainsKey(key))
			{
				string[] components = GetString(key).Split(',');
				if(components.Length >= 3)
				{
					float r,g,b;
					// Components are on a 0–255 scale and alpha defaults to opaque; "255,0,0"
					// gives Color(1,0,0,1), and components past the fourth are ignored.
					float a = 255;
					if(float.TryParse(components[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out r) &&
						float.TryParse(components[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out g) &&
						float.TryParse(components[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out b))
					{
						if(components.Length == 3 || float.TryParse(components[3], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out a))
						{
							return new Color(r/255, g/255, b/255, a/255);
						}
					}
				}
				Debug.LogError("Invalid color: " + GetString(key));
			}
			return defaultColor;
		}
	}
	
	public class ConfigFileParser
	{	
		//line itself shouldn't have any carriage returns or line feeds in it
		private static void ParseLine(string line, Dictionary<string,string> dict)
		{
			//trim off any whitespace
			line = line.Trim();
			//find the name
			string entryName = string.Empty;
			string entryValue = string.Empty;
			int idx = 0;
			
			if(line.Length == 0 || line[0] == '$')
			{
				return;
			}
			
			//look for the first whitespace char, that delineates the end of the name
			for(idx = 0; idx < line.Length; idx++)
			{
				// Without whitespace the loop stops on the last character and leaves idx there, so
				// a bare name gets no value and is never stored.
				if(line[idx] == ' ' || line[idx] == '\t' || idx == line.Length -1)
				{
					entryName = line.Substring(0,idx);
					break;
				}
			}
			
			//look for the first character after that
			if(idx < line.Length-1)
			{
				// The value starts with the separating whitespace, which Trim removes below.
				entryValue = line.Substring(idx, line.Length-idx);
			}
			
			if(entryValue.Length > 0)
			{
				//cut off any comments
				for(int i = 0; i < entryValue.Length; i++)
				{
					if(entryValue[i] == '$')
					{
						// After truncation the loop condition fails, so the value ends at the
						// first $. The length check ran before this, so "a $note" still stores a
						// as an empty string.
						entryValue = entryValue.Substring(0, i);
					}
				}
				
				entryValue = entryValue.Trim();
				dict[entryName] = entryValue;
			}
		}
		
		public static ConfigFileContents ParseString(string text)
		{
			return ParseString(text, null);
		}
		
		public static ConfigFileContents ParseString(string text, ConfigFileContents addTo)
		{
			Dictionary<string,string> dict = null;
			if(addTo != null)
			{
				dict = addTo.dictionary;
			}
			else
			{
				dict = new Dictionary<string, string>();
			}
			
			if(text != null)
			{
				//go through text and look for line separators. 
				//when you find one, cut out the line and parse
				int startIdx = 0;
				int lines = 0;
				for(int i = 0; i < text.Length; i++)
				{
					// "\r\n" produces an empty line between its two characters, which ParseLine
					// skips; the last line is taken even without a trailing newline.
					if(text[i] == '\n' || text[i] == '\r' || i == text.Length-1)
					{
						//cut out this line
						string line = text.Substring(startIdx, i-startIdx+1);
						//parse the line into the dictionary
						ParseLine(line, dict);
						//update the start index
						startIdx = i+1;
						lines++;
					}
				}
			}
			
			//pass back the dictionary
			if(addTo != null)
			{
				return addTo;
			}
			else
			{
				return new ConfigFileContents(dict);
			}
		}
		
		public static ConfigFileContents ParseTextAsset(TextAsset asset, ConfigFileContents addTo = null)
		{
			string s = null;
			// A null asset parses as empty text, giving empty contents or leaving addTo unchanged.
			if(asset != null)
			{
				s = asset.text;
			}
			return ParseString(s, addTo);
		}
		
		public static ConfigFileContents ParseTextResource(string resourcePath, ConfigFileContents addTo = null)
		{
		 // A missing resource, or one that isn't a TextAsset, becomes null through "as" and is
		 // handled as above.
		 return ParseTextAsset(Resources.Load(resourcePath) as TextAsset, addTo);		
		}

	};
}
