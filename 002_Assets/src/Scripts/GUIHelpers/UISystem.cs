/*
 * Keeps a static registry for a data-driven UI. Control factories are keyed by type string and
 * filled in the static constructor. Control descriptions, texture atlases, fonts and colors are
 * keyed by id and filled by RegisterConfig and RegisterAtlas. When a description is registered,
 * SetupBaseControls links each one whose type is not a factory key to a base description, so a
 * base must be registered before the descriptions that name it. CreateControl looks up a
 * description, runs the factory for its type and calls Init. The class also tracks the screen size
 * and can round rects to whole pixels.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Priralin
{
	public enum UISystemQualitySettings
	{
		Low,
		High,
	}

	public static class UISystem
	{
		public static UISystemQualitySettings qualitySetting = UISystemQualitySettings.High;

		public static bool pixelPerfect = false;

		/// <summary>
		/// Set from the screen size when the class is first used; Update replaces it whenever that
		/// size changes, and its origin stays at zero.
		/// </summary>
		static Rect _safeArea = new Rect(0, 0, Screen.width, Screen.height);

		/// <summary>
		/// The part of the screen the UI may use (the whole screen here).
		/// </summary>
		public static Rect safeArea
		{
			get { return _safeArea; }
		}

		public static bool hasSafeArea
		{
			// True only while the stored rect differs from the live screen, for instance after a
			// resize and before Update has run.
			get { return _safeArea.x != 0 || _safeArea.y != 0 || _safeArea.width != Screen.width || _safeArea.height != Screen.height; }
		}

		/// <summary>
		/// Called once a frame after the UI tree was updated: follows changes of the screen size and orientation.
		/// </summary>
		public static void Update()
		{
			// A square screen counts as landscape because the test is >=; 1080x1920, for example,
			// gives portrait.
			UIControlInfo.deviceOrientation = Screen.width >= Screen.height ? "landscape" : "portrait";
			if (_safeArea.width != Screen.width || _safeArea.height != Screen.height)
			{
				_safeArea = new Rect(0, 0, Screen.width, Screen.height);
			}
		}

		public static Rect MakePixelPerfect(Rect r)
		{
			if(pixelPerfect)
			{
				// Each field is rounded on its own by Mathf.RoundToInt, which rounds halves to
				// even: (10.4, 3.6, 99.5, 20.5) becomes (10, 4, 100, 20). The right edge is not
				// rounded itself, so it can move by up to a pixel.
				return new Rect(r){
					x = (float)Mathf.RoundToInt(r.x),
					y = (float)Mathf.RoundToInt(r.y),
					width = (float)Mathf.RoundToInt(r.width),
					height = (float)Mathf.RoundToInt(r.height)
				};
			}
			return r;
		}

		/// <summary>
		/// Each call should return a new control; CreateControl calls Init on the result.
		/// </summary>
		public delegate UIControl UIControlCreate();

		#region creators

		static UIControl CreateUIControl_Sprite()
		{
			return new UIControl_Sprite();
		}

		static UIControl CreateUIControl_NineSlice()
		{
			return new UIControl_NineSlice();
		}

		static UIControl CreateUIControl_Container()
		{
			return new UIControl_Container();
		}

		static UIControl CreateUIControl_Label()
		{
			return new UIControl_Label();
		}

		static UIControl CreateUIControl_Button()
		{
			return new UIControl_Button();
		}

		static UIControl CreateUIControl_DrawCall()
		{
			return new UIControl_DrawCall();
		}

		static UIControl CreateUIControl_ScrollPane()
		{
			return new UIControl_ScrollPane();
		}

		static UIControl CreateUIControl_Grid()
		{
			return new UIControl_Grid();
		}

		static UIControl CreateUIControl_Prefab()
		{
			return new UIControl_Prefab();
		}

		static UIControl CreateUIControl_ToggleButton()
		{
			return new UIControl_ToggleButton();
		}

		/// <summary>
		/// C# runs all static field initializers before this body, so the creators dictionary
		/// declared below already exists when RegisterCreator runs. Each key here is a string that
		/// a description's type must match for it to be instantiated directly.
		/// </summary>
		static UISystem()
		{
			RegisterCreator("sprite", CreateUIControl_Sprite);
			RegisterCreator("nineslice", CreateUIControl_NineSlice);
			RegisterCreator("container", CreateUIControl_Container);
			RegisterCreator("add_to", CreateUIControl_Container);	// MAGIC
			RegisterCreator("label", CreateUIControl_Label);
			RegisterCreator("button", CreateUIControl_Button);
			RegisterCreator("drawcall", CreateUIControl_DrawCall);
			RegisterCreator("scrollpane", CreateUIControl_ScrollPane);
            RegisterCreator("grid", CreateUIControl_Grid);
            RegisterCreator("prefab", CreateUIControl_Prefab);
            RegisterCreator("togglebutton", CreateUIControl_ToggleButton);
		}
		#endregion

		/// <summary>
		/// Maps a type string to its factory; a description whose type is absent here must resolve
		/// to a base description instead.
		/// </summary>
		static Dictionary<string, UIControlCreate> creators = new Dictionary<string, UIControlCreate>();
		/// <summary>
		/// Registered descriptions by id; these ids also act as type names for other descriptions
		/// in SetupBaseControls.
		/// </summary>
		static Dictionary<string, UIControlInfo> controlInfos = new Dictionary<string, UIControlInfo>();
		static Dictionary<string, UITextureAtlas> atlases = new Dictionary<string, UITextureAtlas>();
		static Dictionary<string, UIFont> fonts = new Dictionary<string, UIFont>();
		static Dictionary<string, UIColorInfo> colors = new Dictionary<string, UIColorInfo>();

		public delegate void AtlasChangedCallback(string atlasPath);
		/// <summary>
		/// Invoked by AtlasChanged with the resource path, after the atlas has been registered
		/// again.
		/// </summary>
		public static AtlasChangedCallback atlasChangedCallback = null;
		
		/// <summary>
		/// A null factory is refused with an error, and a repeated type logs a warning before the
		/// new factory replaces the old one. A null type makes the dictionary throw
		/// ArgumentNullException.
		/// </summary>
		public static void RegisterCreator(string type, UIControlCreate factoryMethod)
		{
			if(factoryMethod == null)
			{
				Debug.LogError("Cannot register null factoryMethod!");
				return;
			}

			if( creators.ContainsKey(type) )
			{
				Debug.LogWarning("Control type '" + type + "' already registered");
			}

			creators[type] = factoryMethod;
		}

		/// <summary>
		/// Registers ui config located in Resources
		/// </summary>
		/// <param name="configFilePath">Config file path relative to Resources</param>
		public static bool RegisterConfig(string configFilePath)
		{
			// The as cast yields null both when nothing is found and when the resource is not a
			// TextAsset.
			TextAsset asset = Resources.Load(configFilePath) as TextAsset;
			if(RegisterConfig(asset))
			{
				return true;
			}

			Debug.LogError("Unable to load config " + configFilePath);
			return false;
		}

		public static bool RegisterConfigFromXMLText(string xml)
		{
			return RegisterConfig(UIConfig.LoadFromXMLText(xml));
		}

		public static bool RegisterConfig(TextAsset asset)
		{
			UIConfig config = UIConfig.Load(asset);
			return RegisterConfig(config);
		}

		public static UIControl CreateControlFromXML<T>(string xml) where T : UIControl
		{
			if(null == xml)
			{
				return null;
			}

			// Wrapping the fragment as a whole config lets UIConfig parse a single control; only
			// the first control is used.
			xml = "<ui><controls>" + xml + "</controls></ui>";

			UIConfig config = UIConfig.LoadFromXMLText(xml);
			if(null == config)
			{
				Debug.LogError("Unable to parse config xml=" + xml);
				return null;
			}
			
			if(config.controls == null || config.controls.Length == 0)
			{
				Debug.LogError("no controls defined in xml=" + xml);
				return null;
			}

			// The control gets its base links like a registered one but is never added to
			// controlInfos, so it cannot later be found by id.
			if(!SetupBaseControls(config.controls[0]))
			{
				Debug.LogError("unable to setup parent controls");
				return null;
			}

			return (UIControl)CreateControl<T>(config.controls[0]);

		}
		
		/// <summary>
		/// Registers controls, then atlases, then fonts, then colors. Entries with a null id are
		/// skipped, and a repeated id is replaced after a warning. A failed control or atlas does
		/// not change the result: only a null config returns false.
		/// </summary>
		public static bool RegisterConfig(UIConfig config)
		{
			if(config != null)
			{
				if(config.controls != null)
				{
					for(int i = 0; i < config.controls.Length; ++i)
					{
						UIControlInfo info = config.controls[i];
						if(info != null && info.id != null)
						{
							// The warning is logged before base setup; if setup then fails, the
							// earlier description is kept.
							if(controlInfos.ContainsKey(info.id))
							{
								Debug.LogWarning("A control with id '" + info.id + "' was already registered and will be replaced.");
							}

							// Bases are looked up in controlInfos as the loop runs, so within one
							// config a base must come before the controls whose type names it.
							if(!SetupBaseControls(info))
							{
								continue;
							}

							controlInfos[info.id] = info;
						}
					}
				}

				if(config.atlases != null)
				{
					for(int i = 0; i < config.atlases.Length; ++i)
					{
						UITextureAtlasInfo info = config.atlases[i];
						// The boolean result is ignored, so a failed atlas is only logged.
						RegisterAtlas(info.resourcePath, info.id);
					}
				}

				if(config.fonts != null)
				{
					for(int i = 0; i < config.fonts.Length; ++i)
					{
						UIFontInfo info = config.fonts[i];
						if(info != null && info.id != null)
						{
							if(fonts.ContainsKey(info.id))
							{
								Debug.LogWarning("A font with id '" + info.id + "' was already registered and will be replaced.");
							}
							fonts[info.id] = UIFont.FromInfo(info);
						}
					}
				}

				if(config.colors != null)
				{
					for(int i = 0; i < config.colors.Length; ++i)
					{
						UIColorInfo info = config.colors[i];
						if(info != null && info.id != null)
						{
							if(colors.ContainsKey(info.id))
							{
								Debug.LogWarning("A color with id '" + info.id + "' was already registered and will be replaced.");
							}
							colors[info.id] = info;
						}
					}
				}

				return true;
			}
			Debug.LogError("config is null!");
			return false;
		}

		/// <summary>
		/// Both strings must be non-empty; the atlas is loaded from its Resources path and stored
		/// under id.
		/// </summary>
		public static bool RegisterAtlas(string resourcePath, string id)
		{
			if(resourcePath == null || resourcePath.Length == 0 || id == null || id.Length == 0)
			{
				Debug.LogError("Unable to register atlas: " + resourcePath + " " + id);
				return false;
			}

			UITextureAtlas atlas = UITextureAtlas.CreateFromResourcePath(resourcePath);
			if(atlas != null)
			{
				return RegisterAtlas(atlas, id);
			}
			Debug.LogError("Unable to load atlas: " + resourcePath);
			return false;
		}

		public static bool RegisterAtlas(TextAsset textAsset, string id)
		{
			if(textAsset == null || id == null || id.Length <= 0)
			{
				Debug.LogError("Unable to register texture atlas!");
				return false;
			}

			UITextureAtlas atlas = UITextureAtlas.CreateFromJson(textAsset.text);
			return RegisterAtlas(atlas, id);
		}

		/// <summary>
		/// Final step of every RegisterAtlas overload; a repeated id replaces the stored atlas
		/// after a warning.
		/// </summary>
		public static bool RegisterAtlas(UITextureAtlas atlas, string id)
		{
			if(atlas == null || id == null || id.Length <= 0)
			{
				Debug.LogError("Unable to register atlas!");
				return false;
			}

			if(atlases.ContainsKey(id))
			{
				Debug.LogWarning("An atlas with id '" + id + "' was already registered and will be replaced.");
			}

			atlases[id] = atlas;
			return true;
		}

		/// <summary>
		/// Returns the text after the last '/': "UI/Atlases/Main" gives "Main", a path with no
		/// slash is returned whole, and an empty string or a path ending in '/' gives null.
		/// </summary>
		public static string MakeIdFromResourcePath(string resourcePath)
		{
			if(resourcePath != null)
			{
				int lastSlash = resourcePath.LastIndexOf( '/' );
				if(lastSlash + 1 < resourcePath.Length)
				{
					string id = resourcePath.Substring(lastSlash + 1);
					if(id.Length > 0)
					{
						return id;
					}
				}
			}
			return null;
		}

		public static bool RegisterAtlas(string resourcePath)
		{
			string id = MakeIdFromResourcePath (resourcePath);
			if(id != null)
			{
				return RegisterAtlas(resourcePath, id);
			}
			return false;
		}

		/// <summary>
		/// Atlases are cached under the file name alone, so two paths ending in the same name share
		/// one entry and the second path gets the atlas registered first. With a null id, both
		/// calls below log errors and null is returned.
		/// </summary>
		public static UITextureAtlas GetAtlasFromPath(string resourcePath)
		{ 
			string id = MakeIdFromResourcePath (resourcePath);
			if(id != null && atlases.ContainsKey(id))
				return GetTextureAtlas(id);
			
			RegisterAtlas(resourcePath,id);
			return GetTextureAtlas(id);
		}
				
		/// <summary>
		/// Walks a description tree depth first, and one unresolved node fails the whole tree. A
		/// node whose type is a factory key needs no base. Otherwise it first tries what
		/// FindCombinedChild returns for its id from its parent's base, marking that match to be
		/// ignored by the parent. It then falls back to the registered description named by its
		/// type, so a node of type "dialog" with no "dialog" factory gets the description with id
		/// "dialog". Children of type alt_setup are skipped.
		/// </summary>
		private static bool SetupBaseControls(UIControlInfo info, UIControlInfo parentInfo = null)
		{
			// A null type is checked as the empty string, which is not a key registered in the
			// static constructor, so such a node needs a base.
			if(!creators.ContainsKey(info.type != null ? info.type : ""))
			{
				if(parentInfo != null && parentInfo.baseInfo != null)
				{
					info.baseInfo = parentInfo.baseInfo.FindCombinedChild(info.id);
					if(info.baseInfo != null)
					{
						parentInfo.AddChildToIgnore(info.baseInfo);
					}
				}

				if(info.baseInfo == null)
				{
					info.baseInfo = FindControlInfo(info.type);
					if(info.baseInfo == null)
					{
						Debug.LogError("Could not find control type: " + info.type);
						return false;
					}
				}
			}

			if(info.children != null)
			{
				for(int i = 0; i < info.children.Length; ++i)
				{
					UIControlInfo child = info.children[i];
					if(child.type == "alt_setup")
						continue;

					if(!SetupBaseControls(child, info))
					{
						return false;
					}
				}
			}

			return true;
		}

		public static UIControlInfo FindControlInfo(string id)
		{
			if(id != null)
			{
				if(controlInfos.ContainsKey(id))
				{
					return controlInfos[id];
				}
			}
			return null;
		}

		/// <summary>
		/// Logs an error for a missing or null id unless warnIfNotRegistered is false, and returns
		/// null either way.
		/// </summary>
		public static UITextureAtlas GetTextureAtlas(string id, bool warnIfNotRegistered = true)
		{
			if(id != null)
			{
				if(atlases.ContainsKey(id))
				{
					return atlases[id];
				}
			}
			if(warnIfNotRegistered == true)
			{
				Debug.LogError("Atlas is not registered: " + id);
			}

			return null;
		}

		public static UIFont GetFont(string id)
		{
			if(id != null)
			{
				if(fonts.ContainsKey(id))
				{
					return fonts[id];
				}
			}
			return null;
		}

		public static UIControl CreateControl(string id)
		{
			return CreateControl<UIControl>(id);
		}

		/// <summary>
		/// An unknown id gives a null description, and CreateControl then returns null without
		/// logging.
		/// </summary>
		public static T CreateControl<T>(string id) where T : UIControl
		{
			UIControlInfo info = FindControlInfo(id);
			return CreateControl<T>(info);
		}

		/// <summary>
		/// Only a description whose type is a factory key produces a control; other types and a
		/// null description return null with no message. Init runs before the type test, so a
		/// control that is not a T is still built and initialised before null is returned.
		/// </summary>
		public static T CreateControl<T>(UIControlInfo info) where T : UIControl
		{
			UIControl result = null;
			if(info != null)
			{
				if(info.type == null)
				{
					Debug.LogError("Cannot create a control that has null type.");
					return null as T;
				}
				if(info.type == "alt_setup")
				{
					return null as T;
				}

				if(creators.ContainsKey(info.type))
				{
					result = creators[info.type]();
				}
			
				if(result != null)
				{
					result.Init(info);
				}
			}

			if(result != null)
			{
				if(result is T)
				{
					return (result as T);
				}

				// info is not null here, because result is set only inside the info check above.
				Debug.LogError("Control cannot be cast to the specified type" + (info.id != null ? (": " + info.id) : ""));
			}

			return null as T;
		}

		public static void AtlasChanged(string atlasPath)
		{
			if(atlasPath == null || atlasPath.Length == 0)
				return;

			// Only supports loading with resource path formatted as the unity atlases assets
			if(atlasPath.IndexOf("Assets/Resources/") < 0)
				return;

			// Remove extension
			string resourcePath = atlasPath.Substring("Assets/Resources/".Length);
			// For "Assets/Resources/UI/Main.txt" this gives "UI/Main.txt" and then "UI/Main",
			// which is registered again under id "Main". Dropping four characters assumes a dot
			// plus a three-letter extension.
			resourcePath = resourcePath.Substring(0, resourcePath.Length - 4);

			// Re-register the atlas
			RegisterAtlas(resourcePath);

			// Notify system
			if(atlasChangedCallback != null)
			{
				atlasChangedCallback(resourcePath);
			}
		}

		public static bool HasRegisteredColor(string colorId)
		{
			if(colorId != null)
			{
				return colors.ContainsKey(colorId);
			}
			return false;
		}

		/// <summary>
		/// There is no check here: an unregistered id makes the dictionary throw
		/// KeyNotFoundException and a null id throws ArgumentNullException, so call
		/// HasRegisteredColor first.
		/// </summary>
		public static Color GetRegisteredColor(string colorId)
		{
			return colors[colorId].unityColor;
		}
	}

	internal static class RectExtensions
	{
		/// <summary>
		/// Returns the smallest rect holding both; Rect is a struct, so the caller's rect is
		/// unchanged. Width grows before x moves, which keeps the right edge fixed: (10,10,20,20)
		/// with (5,15,40,5) gives (5,10,40,20).
		/// </summary>
		public static Rect GrowToFit(this Rect rect, Rect other)
		{
			if(other.x < rect.x)
			{
				rect.width += rect.xMin - other.xMin;
				rect.x = other.x;
			}
			
			if(other.y < rect.y)
			{
				rect.height += rect.yMin - other.yMin;
				rect.y = other.y;
			}
			
			if(other.x + other.width > rect.x + rect.width)
			{
				rect.width += (other.x + other.width) - (rect.x + rect.width);
			}
			
			if(other.y + other.height > rect.y + rect.height)
			{
				rect.height += (other.y + other.height) - (rect.y + rect.height);
			}
			return rect;
		}
	}
}
