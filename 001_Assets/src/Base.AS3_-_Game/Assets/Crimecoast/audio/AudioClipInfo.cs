/*
 * Holds one clip's settings as read from the audio JSON config, with helpers for volume and for a
 * random choice among variations.
 */
using UnityEngine;
using System;

public class AudioClipInfo
{
	public class StartSoundAtInfo
	{
		public string audioClipId;
		public double time = -1;
	}

	public string id;
	public string comment;
	public string groupId;
	public string resourcePath;
	public int volume = 100;
	public bool forcePlay;
	public bool loop;
	public bool replaceOldestInstance;
	public double replaceOldestInstanceMinAge;
	public int maxInstances;
	public string[] killSoundIds;
	public string[] checkSoundIds;
	public string[] variations;
	public StartSoundAtInfo startSoundAt;
	public string description;
	public double allowReplayDelay;
	public bool onlyIfNotPlaying;
	public double fadeOutGroup = -1;
	public DateTime lastPlayed = DateTime.MinValue;
	public double fadeInTime = -1;
	public bool resumeOnPlay;
	public double _lastKnownTime;
	
	public float GetVolume ()
	{
		// volume is a percentage, so 50 gives 0.5; values outside 0..100 are clamped, so 150 gives
		// 1.
		return Mathf.Clamp01 (volume / 100f);
	}
	
	public string SelectClipFromVariations ()
	{
		string name = resourcePath;
		if (variations != null) {
			int nRandOptions = variations.Length + 1;
			// The upper bound is exclusive, so with 2 variations selected is 0..2 and 0 keeps
			// resourcePath, each option equally likely.
			int selected = UnityEngine.Random.Range (0, nRandOptions);
			if (selected > 0) {
				name = variations [selected - 1];
			}
		}
		return name;
	}
}
