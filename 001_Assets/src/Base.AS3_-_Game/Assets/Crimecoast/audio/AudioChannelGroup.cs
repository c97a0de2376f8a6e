/*
 * Manages a fixed pool of AudioChannel objects for one configured group and decides whether and
 * where a clip may play. Play runs a chain of checks taken from the clip's settings, may stop
 * other channels, picks a free channel round-robin and passes the clip on to AudioChannel.Play.
 * Volume is stored in PlayerPrefs under a key built from the group id, and the squared 3D radius
 * and cutoff are computed once from the config. AudioManager forwards handler lookups, stops and
 * per-frame Update calls to each group.
 */
using UnityEngine;
using System;

public class AudioChannelGroup
{
	private AudioChannel[] channels;
	
	/// <summary>
	/// Start point of the next round-robin search for a free channel; set to the index of the
	/// channel last handed out.
	/// </summary>
	private int lastChannelIndex = 0;
	
	public ChannelGroupConfig config;
	
	private AudioChannelGroup (ChannelGroupConfig config, GameObject gameObject)
	{
		this.config = config;
		channels = new AudioChannel[config.channelCount];
		for (int i = 0; i < config.channelCount; i++)
			channels [i] = AudioChannel.Create (gameObject, this, i);
	}

	public int channelCount {
		get { return channels != null ? channels.Length : 0; }
	}

	/// <summary>
	/// -1 means not yet read; the first get loads the stored value, with 1 as the default.
	/// </summary>
	private float _volume = -1;

	public const string playerPrefsKeyPrefix = "audio_audiogroup_enabled";

	public float volume {
		get {
			if (_volume < 0)
				_volume = PlayerPrefs.GetFloat (playerPrefKey, 1f);
			return _volume;
		}
		set {
			// Clamped to 0..1 and saved immediately, so a value of 1.4 is stored as 1.
			_volume = Mathf.Clamp01 (value);
			PlayerPrefs.SetFloat (playerPrefKey, _volume);
		}
	}

	string _playerPrefKey = null;

	string playerPrefKey {
		get {
			if (_playerPrefKey == null) {
				// Built once from the prefix and the group id; a group with id music would use
				// audio_audiogroup_enabledmusic.
				_playerPrefKey = playerPrefsKeyPrefix + config.id;
			}
			return _playerPrefKey;
		}
	}

	float _threeDRadiusSq = -1;

	public float threeDRadiusSq {
		get {
			// -1 marks the value as not computed; a zero radius caches 0, which still counts as
			// computed.
			if (_threeDRadiusSq >= 0)
				return _threeDRadiusSq;
			_threeDRadiusSq = (float)(config.threeDRadius * config.threeDRadius);
			return _threeDRadiusSq;
		}
	}

	float _threeDCutoffSq = -1;

	public float threeDCutoffSq {
		get {
			if (_threeDCutoffSq >= 0)
				return _threeDCutoffSq;
			_threeDCutoffSq = (float)(config.threeDCutoff * config.threeDCutoff);
			return _threeDCutoffSq;
		}
	}

	public string id {
		get { return config.id; }
	}

	public static AudioChannelGroup Create (ChannelGroupConfig config, GameObject gameObject)
	{
		// A missing or empty id, or a channel count of zero, is rejected with null, and
		// AudioManager.Init skips that group.
		if (config == null || config.id == null || config.id.Length == 0 || config.channelCount == 0) {
			UnityEngine.Debug.LogError ("SoundGroup - Invalid parameters");
			return null;
		}

		return new AudioChannelGroup (config, gameObject);
	}

	AudioChannel GetAvailableChannel ()
	{
		for (int i = 0; i < channels.Length; i++) {
			// Wraps around from lastChannelIndex: with 4 channels and lastChannelIndex 2, it
			// checks 2, 3, 0 and 1.
			int ri = (i + lastChannelIndex) % channels.Length;
			AudioChannel ch = channels [ri];
			if (!ch.isPlaying) {
				// Stored so the next search starts here; GetStateString also calls this method and
				// so moves the index too.
				lastChannelIndex = ri;
				return ch;
			}
		}
		return null;
	}

	int CountBusyChannels ()
	{
		int count = 0;
		for (int i = 0; i < channels.Length; i++) {
			if (channels [i].isPlaying)
				count++;
		}
		return count;
	}

	public bool HasFadingOutChannels ()
	{
		for (int i = 0; i < channels.Length; i++) {
			float fn = channels [i].FadeOutVolume ();
			// A channel counts as fading only while its fade volume is strictly between 0.01 and
			// 0.99.
			if (0.01f < fn && fn < 0.99f)
				return true;
		}
		return false;
	}

	int CountPlayingInstances (AudioClipInfo clipInfo)
	{
		int count = 0;
		for (int i = 0; i < channels.Length; i++)
			if (channels [i].isPlaying && channels [i].clipInfo == clipInfo)
				count++;
		return count;
	}

	/// <summary>
	/// Stops the first channel in index order that plays this clip and is at least minAge old, and
	/// in a 3D group also has a last3DMultiplier no greater than the new sound's; returns whether a
	/// channel was stopped.
	/// </summary>
	bool StopOldestInstanceWithMinimumAgeAndLower3DMultiplier (AudioClipInfo clipInfo, float minAge, AudioManager.AudioPositionalFunc positionalFunc)
	{
		float new3DMultiplier = 1;
		if (config.is3D && positionalFunc != null) {
			new3DMultiplier = Calc3DMultiplier (positionalFunc.Invoke ());
		}
		for (int i = 0; i < channels.Length; i++) {
			if (channels [i].clipInfo == clipInfo && channels [i].isPlaying && channels [i].time >= minAge) {
				if (!config.is3D || new3DMultiplier >= channels [i].last3DMultiplier) {
					channels [i].Stop ();
					return true;
				}
			}
		}
		return false;
	}

	public AudioChannel IsClipPlaying (string id)
	{
		for (int i = 0; i < channels.Length; i++) {
			if (channels [i].clipInfo != null && channels [i].clipInfo.id == id && channels [i].isPlaying) {
				return channels [i];
			}
		}
		return null;
	}

	public int Play (AudioClipInfo info, AudioManager.AudioPositionalFunc positionalFunc)
	{
		if (info.onlyIfNotPlaying) {
			AudioChannel ch = IsClipPlaying (info.id);
			// A fading instance does not block the new play; only a playing channel with
			// fadeOutTime of zero or less refuses it.
			if (ch != null && ch.fadeOutTime <= 0) {
				return -1;
			}
		}

		// A 3D group needs a position to compute distance volume.
		if (config.is3D && positionalFunc == null) {
			DEDebug.LogErrorWithStackTrace ("channel group " + id + " is a 3D group, however no positional info was supplied.");
			return -1;
		}

		if (info == null) {
			Debug.LogError ("info is null");
			return -1;
		}

		if (info.allowReplayDelay > 0) {
			// lastPlayed defaults to DateTime.MinValue, so a first play passes; with a delay of
			// 0.5, a replay 0.3 seconds later is refused.
			if (System.DateTime.Now.Subtract (info.lastPlayed).TotalSeconds < info.allowReplayDelay) {
				return -1;
			}
		}
		
		// Kill targets are stopped before the later checks, so they end even if this play is then
		// refused; only channels in this group are searched.
		if (info.killSoundIds != null) {
			for (int i = 0; i < info.killSoundIds.Length; i++) {
				AudioChannel ch = IsClipPlaying (info.killSoundIds [i]);
				// Repeats because several channels in this group may play the same id.
				while (ch != null) {
					ch.Stop ();
					ch = IsClipPlaying (info.killSoundIds [i]);
				}
			}
		}

		// Any playing clip listed here blocks this one.
		if (info.checkSoundIds != null) {
			for (int i = 0; i < info.checkSoundIds.Length; i++) {
				if (IsClipPlaying (info.checkSoundIds [i]) != null) {
					return -1;
				}
			}
		}

		AudioChannel availCh = GetAvailableChannel ();
		if (availCh == null) {
			// With no free channel, forcePlay takes channel 0, whatever it is playing.
			if (info.forcePlay) {
				availCh = channels [0];
				availCh.Stop ();
			} else {
				return -1;
			}
		}
		// A path that fails to load as an AudioClip refuses the play.
		AudioClip ac = Resources.Load (info.resourcePath) as AudioClip;
		if (ac == null) {
			Debug.LogError ("Unable to load audio clip " + info.id + " from path '" + info.resourcePath + "'");
			return -1;
		}
		
		// A maxInstances of zero or less means no per-clip limit.
		if (info.maxInstances > 0) {
			int numInstances = CountPlayingInstances (info);
			if (numInstances >= info.maxInstances) {
				if (info.replaceOldestInstance) {
					StopOldestInstanceWithMinimumAgeAndLower3DMultiplier (info, (float)info.replaceOldestInstanceMinAge, positionalFunc);
				} else
					return -1;
			}
		}

		return availCh.Play (info, positionalFunc);
	}
	
	public float Calc3DMultiplier (Vector2 position)
	{
		float zoom = AudioManager.currentCameraZoom;
		float mult = 1;
		float distSq = (position - AudioManager.currentCameraPosition).sqrMagnitude;
		// Volume falls off linearly in squared distance between the radius and the cutoff: a
		// radius of 10 and a cutoff of 20 give 100 and 400, so a distance of 15 (225) yields 1 -
		// 125/300, about 0.58.
		if (threeDRadiusSq < distSq && distSq < threeDCutoffSq) {
			mult = 1 - ((distSq - threeDRadiusSq) / (threeDCutoffSq - threeDRadiusSq));
		} else if (distSq < threeDRadiusSq) {
			mult = 1;
		} else {
			mult = 0;
		}
		return DEMath.Min (zoom, mult);
	}
	
	public AudioChannel GetChannelByHandler (int handler)
	{
		for (int i = 0; i < channels.Length; i++) {
			// Only playing channels match, so the handler of a finished sound is no longer found.
			if (channels [i].isPlaying && channels [i].handler == handler) {
				return channels [i];
			}
		}
		return null;
	}
	
	public bool Stop (int handler)
	{
		AudioChannel ch = GetChannelByHandler (handler);
		if (ch != null) {
			ch.Stop ();
			return true;
		} else {
			return false;
		}
	}
	
	public AudioChannel FindFirstChannelPlaying (string audioId)
	{
		for (int i = 0; i < channels.Length; i++) {
			if (channels [i].isPlaying) {
				if (channels [i].clipInfo.id == audioId)
					return channels [i];
			}
		}
		return null;
	}
	
	public void StopAll ()
	{
		for (int i = 0; i < channels.Length; i++) {
			channels [i].Stop ();
		}	
	}
	
	public void StopAll (string audioClipId)
	{
		for (int i = 0; i < channels.Length; i++) {
			if (channels [i].isPlaying && channels [i].clipInfo.id == audioClipId)
				channels [i].Stop ();
		}	
	}
	
	public void Update ()
	{
		for (int i = 0; i < channels.Length; i++) {
			channels [i].Update ();
		}
	}
	
	public string GetStateString ()
	{
		// Reports busy and total channels, as in Group=sfx (3/4), and adds (full) when no channel
		// is free.
		string state = "Group=" + id + " (" + CountBusyChannels () + "/" + channels.Length + ")" + 
						((GetAvailableChannel () == null) ? " (full)" : string.Empty) + 
						(config.is3D ? " (3D)" : string.Empty) + "\n";
		for (int i = 0; i < channels.Length; i++)
			state += "   " + i + " " + channels [i].GetStateString () + "\n";	
		return state;
	}
	
	public void FadeOut (float t, AudioChannel apartFrom = null)
	{
		for (int i = 0; i < channels.Length; i++) {

			// The channel passed as apartFrom is left untouched, so it keeps playing while the
			// rest fade.
			if (channels [i] != apartFrom && channels [i].isPlaying) {
				channels [i].FadeOut (t);
			}
		}
	}
	
	public AudioChannel GetChannelByIndex (int index)
	{
		// There is no bounds check, so an index outside 0..channelCount-1 throws.
		return channels [index];
	}
}
