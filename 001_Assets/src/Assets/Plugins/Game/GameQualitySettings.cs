/*
 * Graphics quality switches for the client. The screen size seen on first use becomes the
 * reference for reduced resolution. Water, decals and the camera are found by scene path and
 * cached, and properties toggle them along with UI quality. AutoSetup applies a stored preset, or
 * otherwise falls back on processor count. Half-world-resolution mode renders the game camera into
 * a smaller texture that a UI draw call displays.
 */
using Priralin;
using UnityEngine;

public static class DEQualitySettings
{
	static Resolution _originalResolution;
	/// <summary>
	/// Set by AutoSetup to 25 for the low settings and 8 for the high preset.
	/// </summary>
	public static int unitHitEffectFrameInterval = 25;

	static GameObject _waterRootObject;
	static GameObject _decalsObject;
	static GameObject _gameCamera;

	/// <summary>
	/// Runs on first access to the class, so the captured size is whatever the screen is at that
	/// moment.
	/// </summary>
	static DEQualitySettings()
	{
		_originalResolution = new Resolution();
		_originalResolution.width = Screen.width;
		_originalResolution.height = Screen.height;
	}

	static Resolution originalResolution
	{
		get { return (_originalResolution); }
	}

	public static Vector2 targetReducedScreenResolution
	{
		get 
		{ 
			// A 768x1280 screen maps to 800x480; any other size is halved with integer division,
			// e.g. 1920x1080 gives 960x540.
			if (originalResolution.width == 768)
			{
				if (originalResolution.height == 1280)
				{
					return (new Vector2(800, 480));
				}
			}
			// default formula
			return (new Vector2(originalResolution.width / 2, originalResolution.height / 2)); 
		}
	}

	public static bool reducedScreenResolution
	{
		get { return (Screen.width < originalResolution.width || Screen.height < originalResolution.height); }
	}

	public static bool waveEffectEnabled
	{
		get
		{
			// The found object is cached; while it is missing, each access searches again, and the
			// getter reports false.
			if (_waterRootObject == null)
			{
				_waterRootObject = GameObject.Find("water_new");
			}
			if (_waterRootObject != null)
			{
				return (_waterRootObject.activeSelf);
			}
			return (false);
		}
		set
		{
			if (_waterRootObject == null)
			{
				_waterRootObject = GameObject.Find("water_new");
			}
			if (_waterRootObject != null)
			{
				_waterRootObject.SetActive(value);
			}
		}
	}

	public static bool decalsEnabled
	{
		get
		{
			if (_decalsObject == null)
			{
				_decalsObject = GameObject.Find("3D Objects/decals");
			}
			if (_decalsObject != null)
			{
				return (_decalsObject.activeSelf);
			}
			return (false);
		}
		set
		{
			if (_decalsObject == null)
			{
				_decalsObject = GameObject.Find("3D Objects/decals");
			}
			if (_decalsObject != null)
			{
				_decalsObject.SetActive(value);
				if (value == true)
				{	
					// this is lame, YES, but Unity for-some-reason won't dynamically enable the renderer
					// also seems that overriding did-become-visible doesn't work either here, so this needs to be there
					_decalsObject.GetComponent<Renderer>().enabled = value;
				}
			}
		}
	}

	public static bool halfWorldResolution
	{
		get
		{
			if (_gameCamera == null)
			{
				_gameCamera = GameObject.Find("/Game/GameCamera");
			}
			if (_gameCamera != null)
			{
				// Half resolution counts as on whenever the game camera renders into any target
				// texture.
				return (_gameCamera.GetComponent<Camera>().targetTexture != null);
			}
			return (false);
		}
	}

	public static bool clearUIDepth
	{
		get
		{
			if (GetUICamera() != null)
			{
				Camera c = GetUICamera().GetComponent<Camera>();
				if (c != null)
				{
					return (c.clearFlags == CameraClearFlags.Depth);
				}		
			}
			return (false);
		}
		set
		{
			// True makes the UI camera clear only depth; false makes it clear nothing.
			GetUICamera().GetComponent<Camera>().clearFlags = value ? CameraClearFlags.Depth : CameraClearFlags.Nothing;
		}
	}

	public static bool uiLowQuality
	{
		get { return (UISystem.qualitySetting == UISystemQualitySettings.Low); }
		set
		{
			if (value)
			{
				UISystem.qualitySetting = UISystemQualitySettings.Low;
			}
			else
			{
				UISystem.qualitySetting = UISystemQualitySettings.High;
			}
		}
	}

	static void SetHalfWorldResolution()
	{
		GameObject o = GameObject.Find("/Game/GameCamera");
		if (o == null || Game.uiSafeArea == null)
		{
			return;
		}
		
		// The texture has the reduced size, no depth buffer, bilinear filtering, no mips and no
		// antialiasing. It is shown through a draw call named worldDrawCall in the safe area,
		// using a UISolidSimple material.
		RenderTexture t = new RenderTexture((int)targetReducedScreenResolution.x, (int)targetReducedScreenResolution.y, 0);
		t.filterMode = FilterMode.Bilinear;
		t.autoGenerateMips = false;
		t.anisoLevel = 0;
		t.depth = 0;
		t.antiAliasing = 1;
		o.GetComponent<Camera>().targetTexture = t;
		
		Material m = new Material(Shader.Find("UISolidSimple"));
		m.mainTexture = t;
		UIControl_DrawCall dc = UISystem.CreateControl<UIControl_DrawCall>("worldDrawCall");
		Game.uiSafeArea.Add<UIControl_DrawCall>(dc, true);
		dc.GetGameObject().GetComponent<Renderer>().material = m;
	}

	static void ClearHalfWorldResolution()
	{
		// Undoes SetHalfWorldResolution by finding the draw call by the name given there and
		// detaching the camera's texture.
		UIControl_DrawCall dc = Game.uiSafeArea.FindControl<UIControl_DrawCall>("worldDrawCall", true);
		if (dc != null)
		{
			dc.RemoveFromTree();
			dc = null;
		}
		
		GameObject o = GameObject.Find("/Game/GameCamera");
		o.GetComponent<Camera>().targetTexture = null;
	}

	static Camera GetUICamera()
	{
		GameObject o = GameObject.Find("/UI");
		if (o != null)
		{
			return (o.GetComponent<Camera>());
		}
		return (null);
	}

	public static void PrintCurrent()
	{
		string buffer = "DEQualitySettings:\n";
		buffer += "DEQualitySettings.halfWorldResolution = " + halfWorldResolution + "\n";
		buffer += "DEQualitySettings.reducedScreenResolution = " + reducedScreenResolution + "\n";
		buffer += "DEQualitySettings.uiLowQuality = " + uiLowQuality;
		DEDebug.Log(buffer);
	}

	public static void AutoSetup()
	{
		DEDebug.Log("SystemInfo.systemMemorySize=" + SystemInfo.systemMemorySize);

		// Preset 0 and preset 1 both apply low settings: no waves, low UI, no decals and interval
		// 25. Preset 2 applies high settings with interval 8. Any other stored value falls through
		// to the automatic path.
		if (PlayerPrefs.HasKey("DEQualitySetting"))
		{
			int prefSetting = PlayerPrefs.GetInt("DEQualitySetting");
			if (prefSetting == 0)
			{
				waveEffectEnabled = false;
				uiLowQuality = true;
				decalsEnabled = false;
				unitHitEffectFrameInterval = 25;
				return;
			}
			else 	if (prefSetting == 1)
			{
				waveEffectEnabled = false;
				uiLowQuality = true;
				decalsEnabled = false;
				unitHitEffectFrameInterval = 25;
				return;
			}
			else 	if (prefSetting == 2)
			{
				waveEffectEnabled = true;
				uiLowQuality = false;
				decalsEnabled = true;
				unitHitEffectFrameInterval = 8;
				return;
			}
		}
		
		// Automatic path: decals are turned on first. Fewer than 4 cores then applies the low
		// settings and returns without logging. Otherwise waves and UI quality keep their current
		// values and the settings are printed.
		decalsEnabled = true;
		
		
	
		if (SystemInfo.processorCount < 4)
		{
			waveEffectEnabled = false;
			uiLowQuality = true;
			decalsEnabled = false;
			unitHitEffectFrameInterval = 25;
			return;
		}
		PrintCurrent();
	}
}
