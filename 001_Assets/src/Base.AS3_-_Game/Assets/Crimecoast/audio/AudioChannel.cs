/*
 * Wraps one Unity AudioSource on its own child GameObject and plays sounds for an
 * AudioChannelGroup. Play loads a clip variation from Resources, resets the fade state, hands out
 * a new handle and may ask the group to fade out. Update must then run every frame to advance the
 * fades, recompute volume and the 3D high-pass cutoff, and trigger any chained sound. Volume is
 * the product of 3D attenuation, fade-out, fade-in, clip volume and group volume; a negative fade
 * time means no fade is active.
 */
using UnityEngine;
using System;

public class AudioChannel
{
	/// <summary>
	/// Instances come only from Create, which sets the AudioSource and group that later methods use
	/// without null checks.
	/// </summary>
	private AudioChannel ()
	{
	}

	public int handler = -1;
	public UnityEngine.AudioSource _audioSource;
	public AudioClipInfo _clipInfo;
	public float fadeOutTimeElapsed;
	public float fadeOutTime = -1;
	public float totalTimePlaying;
	public float fadeInTime = -1;
	public float fadeInTimeElapsed = -1;
	public float last3DMultiplier = 1;
	/// <summary>
	/// Shared by all channels, so every successful Play gets a new handle; it restarts at 0 if the
	/// increment overflows.
	/// </summary>
	static int handlerCounter = 0;
	private AudioChannelGroup group;
	private AudioManager.AudioPositionalFunc positionalFunc;
	public bool startSoundAtStartedSound;
	private UnityEngine.AudioHighPassFilter highPassFilter;

	public UnityEngine.AudioSource audioSource {
		get { return _audioSource; }
	}

	public AudioClipInfo clipInfo {
		get { return _clipInfo; }
	}

	public static AudioChannel Create (GameObject parentGameObject, AudioChannelGroup group, int index)
	{
		if (parentGameObject == null || group == null) {
			Debug.LogError ("gameObject or group are null");
			return null;
		}
		GameObject go = new GameObject (group.id + " #" + index);
		AudioChannel result = new AudioChannel ();
		result._audioSource = go.AddComponent<UnityEngine.AudioSource> ();
		result.group = group;
		go.transform.parent = parentGameObject.transform;
		return result;
	}

	public bool isPlaying {
		get { return audioSource.isPlaying; }
	}

	public AudioClip clip {
		get { return audioSource.clip; }
	}

	public float time {
		get { return audioSource.time; }
		set { audioSource.time = value; }
	}

	public void Stop ()
	{
		audioSource.Stop ();
	}

	public void SetReverb (bool on)
	{
		if (audioSource.gameObject == null)
			return;
		if (on && !IsReverbOn ()) {
			AudioReverbFilter filter = audioSource.gameObject.AddComponent<AudioReverbFilter> ();
			filter.reverbPreset = AudioReverbPreset.Hallway;
			filter.dryLevel = 0;
			filter.room = -1000;
			filter.roomHF = -300;
			filter.roomLF = 0;
			filter.decayTime = 3.1f;
			filter.decayHFRatio = 0.59f;
			filter.reflectionsLevel = -2117;
			filter.reflectionsDelay = 0.055f;
			filter.reverbLevel = 241;
			filter.hfReference = 5000;
			filter.lfReference = 250;
			filter.diffusion = 100;
			filter.density = 100;
		}
		if (!on && IsReverbOn ())
			UnityEngine.Object.Destroy (audioSource.gameObject.GetComponent<AudioReverbFilter> ());
	}

	public void SetPitch (float pitch)
	{
		_audioSource.pitch = pitch;
	}

	public float GetPitch ()
	{
		return _audioSource.pitch;
	}

	public bool IsReverbOn ()
	{
		return audioSource != null && audioSource.gameObject != null && audioSource.gameObject.GetComponent<AudioReverbFilter> () != null;
	}

	/// <summary>
	/// Starts a new fade when none runs or the time is near zero; otherwise it can only shorten the
	/// fade and keeps the current volume. Example: fade 4s, elapsed 1s, volume 0.75; FadeOut(2) has
	/// 3s left &gt; 2, so time becomes 2 and elapsed (1-0.75)*2=0.5, still 0.75. A longer request
	/// is ignored.
	/// </summary>
	public void FadeOut (float time)
	{
		if (fadeOutTime < 0 || time <= 0.001f) {
			fadeOutTime = time;
			fadeOutTimeElapsed = 0;
			return;
		}
		if (fadeOutTime - fadeOutTimeElapsed > time) {
			float percentage = FadeOutVolume ();
			fadeOutTime = time;
			fadeOutTimeElapsed = (1 - percentage) * fadeOutTime;
		}
	}

	public float FadeOutVolume ()
	{
		if (fadeOutTime < 0)
			return 1;

		// A zero or tiny fade time means instant silence and avoids dividing by zero.
		if (fadeOutTime < 0.0001f)
			return 0;
		return Mathf.Clamp01 (1 - fadeOutTimeElapsed / fadeOutTime);
	}

	float Update_FadeOut ()
	{
		if (fadeOutTime < 0)
			return 1;

		fadeOutTimeElapsed += Time.deltaTime;
		float perc = FadeOutVolume ();
		// The channel stops once the fade reaches silence; the fade fields stay set until the next
		// Play resets them.
		if (perc < 0.0001f)
			Stop ();
		return perc;
	}

	public void FadeIn (float time)
	{
		if (fadeInTime < 0 || time <= 0.001f) {
			fadeInTime = time;
			fadeInTimeElapsed = 0;
			return;
		}
		// Same shortening rule as FadeOut, but elapsed maps to the rising volume: 4s fade at 1s is
		// 0.25, and FadeIn(2) sets elapsed to 0.5.
		if (fadeInTime - fadeInTimeElapsed > time) {
			float percentage = FadeInVolume ();
			fadeInTime = time;
			fadeInTimeElapsed = percentage * fadeInTime;
		}
	}

	public float FadeInVolume ()
	{
		if (fadeInTime > 0.0001f)
			return Mathf.Clamp01 (fadeInTimeElapsed / fadeInTime);
		return 1;
	}

	void Update_FadeIn ()
	{
		if (fadeInTime > 0) {
			fadeInTimeElapsed += Time.deltaTime;
			if (fadeInTimeElapsed / fadeInTime >= 1) {
				// Back to -1 once complete, so FadeInVolume returns 1 from then on.
				fadeInTime = -1;
				fadeInTimeElapsed = 0;
			}
		}
	}
	
	public int Play (AudioClipInfo info, AudioManager.AudioPositionalFunc positionalFunc)
	{
		if (info != null) {
			string name = info.SelectClipFromVariations ();
			AudioClip ac = Resources.Load (name) as AudioClip;
			if (ac != null) {
				this.positionalFunc = positionalFunc;
				this._clipInfo = info;
				fadeOutTime = -1;
				fadeOutTimeElapsed = 0;
				fadeInTime = (float)info.fadeInTime;
				fadeInTimeElapsed = 0;
				startSoundAtStartedSound = false;
				
				audioSource.clip = ac;
				audioSource.loop = info.loop;
				audioSource.pitch = 1f;
				// Set after clipInfo and the fade fields, because ComputeVolume reads them; with a
				// fade-in from info this starts at 0.
				audioSource.volume = ComputeVolume ();
				if (info.resumeOnPlay)
					audioSource.time = (float)info._lastKnownTime;
				else
					audioSource.time = 0;
				
				UpdateHighPassFilter ();
				
				audioSource.Play ();
				totalTimePlaying = 0;
				info.lastPlayed = DateTime.Now;
				
				handlerCounter++;
				if (handlerCounter < 0) {
					handlerCounter = 0;
				}

				handler = handlerCounter;
				
				// A negative fadeOutGroup means no group fade; otherwise this channel is passed to
				// the group's fade-out.
				if (info.fadeOutGroup >= 0)
					group.FadeOut ((float)info.fadeOutGroup, this);
				
				return handler;
			} else {
				Debug.LogError ("Unable to load sound clip " + info.resourcePath);
			}
		} else {
			Debug.LogError ("info is null");
		}
		return -1;
	}

	void UpdateHighPassFilter ()
	{
		if (group.config.is3D) {
			if (highPassFilter == null)
				highPassFilter = audioSource.gameObject.GetComponent<AudioHighPassFilter> ();
			if (highPassFilter == null)
				highPassFilter = audioSource.gameObject.AddComponent<AudioHighPassFilter> ();
			if (highPassFilter != null) {
				// Cutoff rises with the cube of (1 - multiplier): min 100, max 1000, multiplier
				// 0.5 gives 100 + 0.125*900 = 212.5.
				float aux = (1f - Calc3DMultiplier ());
				highPassFilter.cutoffFrequency = (float)(group.config.highPassMin + aux * aux * aux * (group.config.highPassMax - group.config.highPassMin));
			}
		} else {
			if (highPassFilter != null) {
				UnityEngine.Object.Destroy (highPassFilter);
				highPassFilter = null;
			}
		}
	}

	public float Calc3DMultiplier ()
	{
		// Caches the value in last3DMultiplier; ComputeVolume and UpdateHighPassFilter each call
		// this again.
		last3DMultiplier = group.Calc3DMultiplier (positionalFunc.Invoke ());
		return last3DMultiplier;
	}

	public float ComputeVolume ()
	{
		if (clipInfo != null) {
			float perc = 1;
			if (group.config.is3D) {
				float min = (float)group.config.min3DMultiplier;
				// Keeps at least min volume at the far end: min 0.2 and multiplier 0.5 give 0.2 +
				// 0.8*0.5 = 0.6.
				perc = min + (1 - min) * Calc3DMultiplier ();
			}
			return perc * FadeOutVolume () * FadeInVolume () * clipInfo.GetVolume () * group.volume;
		} else {
			return 0f;
		}
	}

	public void Update_StartSoundAt ()
	{
		if (clipInfo.startSoundAt != null) {
			// Fires the chained sound at most once per Play, when totalTimePlaying reaches
			// startSoundAt.time.
			if (!startSoundAtStartedSound) {
				if (totalTimePlaying >= (float)clipInfo.startSoundAt.time) {
					if (positionalFunc != null)
						AudioManager.Play (clipInfo.startSoundAt.audioClipId, positionalFunc);
					else
						AudioManager.Play (clipInfo.startSoundAt.audioClipId);
					startSoundAtStartedSound = true;
				}
			}
		}
	}

	public void Update ()
	{
		if (clipInfo != null && isPlaying) {
			Update_FadeIn ();
			Update_FadeOut ();

			audioSource.volume = ComputeVolume ();

			UpdateHighPassFilter ();

			// Checked again because Update_FadeOut may have just stopped the source.
			if (isPlaying) {
				totalTimePlaying += Time.deltaTime;
				Update_StartSoundAt ();
				// Stored so a later Play with resumeOnPlay continues from here.
				clipInfo._lastKnownTime = audioSource.time;
			}
		}
	}

	public string GetStateString ()
	{
		UnityEngine.AudioHighPassFilter hp = audioSource.gameObject.GetComponent<UnityEngine.AudioHighPassFilter> ();
		return (_clipInfo != null ? _clipInfo.id : string.Empty) +
		"  V=" + (int)(ComputeVolume () * 100) +
		" " + (!isPlaying ? "[stopped]" : time.ToString ()) +
		(hp != null ? " hpf=" + hp.cutoffFrequency : string.Empty);
	}
}
