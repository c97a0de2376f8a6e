/*
 * Holds the audio system's global state: a list of channel groups and the clip table, both filled
 * by Init from a JSON config, plus the camera position and zoom that 3D volume uses. Play resolves
 * a clip id to its AudioClipInfo, then to its group by groupId, and hands both to that group,
 * which returns -1 or a value that Stop, FadeOutAndKill and GetChannelByHandler later match by
 * searching every group. Update must run each frame to store camera data and tick the groups. Init
 * has to run first, because several lookups index channelGroups directly.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public static class AudioManager
{
	public static int audioClipCount {
		get { return audioClips != null ? audioClips.Length : 0; }
	}
	
	/// <summary>
	/// Returns null past the end of the table or before Init has loaded it; a negative index is not
	/// guarded and throws.
	/// </summary>
	public static AudioClipInfo GetAudioClip (int index)
	{
		if (audioClips != null && audioClips.Length > index)
			return audioClips [index];
		return null;
	}
	
	/// <summary>
	/// Written by Update and read by AudioChannelGroup.Calc3DMultiplier when it works out distance
	/// volume.
	/// </summary>
	public static Vector2 currentCameraPosition = Vector2.zero;
	public static float currentCameraZoom = 0;
	static GameObject gameObject = null;
	static List<AudioChannelGroup> channelGroups = null;
	static AudioClipInfo[] audioClips = null;
	/// <summary>
	/// Master switch checked by Play, Update and StopAll; it is a plain static field, so unlike
	/// audioEnabled it is not kept in PlayerPrefs.
	/// </summary>
	public static bool enabled = true;
	
	public static void Update (Vector2 camPos, float zoomPercentage)
	{
		// Stored before the groups are ticked, so anything that calls Calc3DMultiplier during this
		// update sees this frame's camera.
		currentCameraPosition = camPos;
		currentCameraZoom = zoomPercentage;
		if (enabled && channelGroups != null) {
			for (int i = 0; i < channelGroups.Count; i++)
				channelGroups [i].Update ();
		}
	}
	
	public static void Init (string configFileName)
	{
		// The host object is created even if loading the config fails, in which case the group
		// list stays null.
		gameObject = new UnityEngine.GameObject ("AudioManager");
		
		// The config always comes from the resource path Audio/AudioConfig; configFileName appears
		// only in the error message below.
		AudioConfig config = AudioConfig.Create ("Audio/AudioConfig");
		
		if (config == null) {
			return;
		}
		
		channelGroups = new List<AudioChannelGroup> ();
		for (int i = 0; i < config.channelGroups.Length; i++) {
			// Create returns null for an invalid group config, and that entry is skipped so the
			// other groups still load.
			AudioChannelGroup group = AudioChannelGroup.Create (config.channelGroups [i], gameObject);
			if (group != null)
				channelGroups.Add (group);
		}
		
		audioClips = config.audioClips;
		if (audioClips == null)
			Debug.LogError ("No audio clips found in config file " + configFileName);
	}
	
	/// <summary>
	/// Linear search by id; with duplicate ids the first entry wins, and AudioConfig only warns
	/// about duplicates.
	/// </summary>
	public static AudioClipInfo FindInfo (string audioClipId)
	{
		for (int i = 0; audioClips != null && i < audioClips.Length; i++) {
			if (audioClips [i].id == audioClipId)
				return audioClips [i];
		}
		return null;
	}
	
	public static AudioChannelGroup FindGroup (string groupId)
	{
		for (int i = 0; i < channelGroups.Count; i++) {
			if (channelGroups [i].id == groupId)
				return channelGroups [i];
		}
		return null;
	}
	
	/// <summary>
	/// Answers whether the clip is playing by returning the first matching channel from the first
	/// group that has one, or null.
	/// </summary>
	public static AudioChannel IsClipPlaying (string audioClipId)
	{
		AudioChannel channel = null;
		for (int i = 0; i < channelGroups.Count; i++) {
			channel = channelGroups [i].IsClipPlaying (audioClipId);
			if (channel != null)
				break;
		}
		return channel;
	}
	
	public delegate Vector2 AudioPositionalFunc ();
	
	public static int Play (string audioClipId)
	{
		return Play (audioClipId, (AudioPositionalFunc)null);
	}
	
	/// <summary>
	/// The delegate captures o, so the position is read again each time it is invoked and follows
	/// the object as it moves.
	/// </summary>
	public static int Play (string audioClipId, DEObject o)
	{
		AudioManager.AudioPositionalFunc positionalFunc = null;
		if (o != null) {
			positionalFunc = delegate(){ return o.position2D; };
		}
		return Play (audioClipId, positionalFunc);
	}
	
	/// <summary>
	/// The delegate captures a copy of p, so the sound stays at that fixed point.
	/// </summary>
	public static int Play (string audioClipId, Vector2 p)
	{
		return Play (audioClipId, delegate()
		{
			return p;
		});
	}
	
	/// <summary>
	/// Returns -1 when audio is off, the id is unknown or its group is missing; otherwise it
	/// returns whatever the group's Play returns.
	/// </summary>
	public static int Play (string audioClipId, AudioPositionalFunc positionalFunc)
	{
		if (!audioEnabled || !enabled)
			return -1;
		
		AudioClipInfo info = FindInfo (audioClipId);
		if (info == null) {
			Debug.LogError ("AudioClipInfo not found: " + audioClipId);
			return -1;
		}
		
		AudioChannelGroup group = FindGroup (info.groupId);
		if (group == null) {
			Debug.LogError ("AudioGroup not found: " + info.groupId);
			return -1;
		}
		
		return group.Play (info, positionalFunc);
	}
	
	/// <summary>
	/// Returns true as soon as one group has stopped a playing channel with this handler.
	/// </summary>
	public static bool Stop (int handler)
	{
		for (int i = 0; channelGroups != null && i < channelGroups.Count; i++)
			if (channelGroups [i].Stop (handler))
				return true;
		return false;
	}

	public static bool FadeOutAndKill (int handler, float time)
	{
		AudioChannel ch = GetChannelByHandler (handler);
		// An unknown or finished handler yields false; a playing channel is faded here, not
		// stopped at once.
		if (ch != null && ch.isPlaying) {
			ch.FadeOut (time);
			return true;
		}
		return false;
	}
	
	public static AudioChannel FindFirstChannelPlaying (string audioId)
	{
		for (int i = 0; channelGroups != null && i < channelGroups.Count; i++) {
			AudioChannel ch = channelGroups [i].FindFirstChannelPlaying (audioId);
			if (ch != null)
				return ch;
		}
		return null;
	}
	
	public static void StopAll ()
	{
		if (enabled)
			for (int i = 0; i < channelGroups.Count; i++)
				channelGroups [i].StopAll ();
	}
	
	public static void StopAll (string audioClipId)
	{
		if (enabled)
			for (int i = 0; i < channelGroups.Count; i++)
				channelGroups [i].StopAll (audioClipId);
	}
	
	public static AudioChannel GetChannelByHandler (int handler)
	{
		for (int i = 0; i < channelGroups.Count; i++) {
			AudioChannel ch = channelGroups [i].GetChannelByHandler (handler);
			if (ch != null)
				return ch;
		}
		return null;
	}
	
	public static void OnGuiDebug ()
	{
		// The panel shows only while the __AudioDebug preference is 1; it must be called during an
		// OnGUI pass because it uses GUI drawing.
		if (PlayerPrefs.GetInt ("__AudioDebug") == 1) {
			string dbgStr = "Audio System Info\n\n";
			for (int i = 0; channelGroups != null && i < channelGroups.Count; i++) {
				dbgStr += channelGroups [i].GetStateString () + "\n";
			}
			Rect pos = new Rect (Screen.width / 2, 0, Screen.width / 2, Screen.height);
			DrawQuad (pos, new Color (0, 0, 0, 0.5f));
			pos.x += 3;
			pos.y += 3;
			// Drawing the text twice, black first and then white one pixel up and to the left,
			// gives a drop shadow.
			GUI.color = Color.black;
			GUI.Label (pos, dbgStr);
			pos.x -= 1;
			pos.y -= 1;
			GUI.color = Color.white;
			GUI.Label (pos, dbgStr);
		}
	}
	
	private static void DrawQuad (Rect position, Color color)
	{
		// A one-pixel texture of the colour becomes the box skin background, so the box fills with
		// that colour; the skin keeps this background for later boxes.
		Texture2D texture = new Texture2D (1, 1);
		texture.SetPixel (0, 0, color);
		texture.Apply ();
		GUI.skin.box.normal.background = texture;
		GUI.Box (position, GUIContent.none);
	}
	
	public static void DebugMenuAudioDebugging (out string text, bool pressed, ref string outText)
	{
		// The label shows the state from before this press, because it is built before the toggle.
		text = "Audio Debug " + (PlayerPrefs.GetInt ("__AudioDebug") == 1 ? "ON" : "OFF");
		if (pressed) {
			PlayerPrefs.SetInt ("__AudioDebug", (PlayerPrefs.GetInt ("__AudioDebug", 0) == 1 ? 0 : 1));
		}
	}
	
	public static void DebugMenuAudioEnabled (out string text, bool pressed, ref string outText)
	{
		string key = "__AudioEnabled";
		text = "Audio " + (PlayerPrefs.GetInt (key) == 1 ? "ON" : "OFF");
		if (pressed) {
			// An unset key counts as on here, so the first press turns audio off.
			PlayerPrefs.SetInt (key, (PlayerPrefs.GetInt (key, 1) == 1 ? 0 : 1));
		}
		// Runs on every call, pressed or not, so all sounds stop whenever the preference is off.
		if (!audioEnabled)
			StopAll ();
	}
	
	public static bool audioEnabled {
		get {
			// Defaults to on when the key is unset; Play checks it together with enabled.
			return PlayerPrefs.GetInt ("__AudioEnabled", 1) == 1;
		}
	}
}
