using System;
using UnityEngine;
using LitJson;

public class ChannelGroupConfig
{
	public string id;
	public int channelCount;
	public bool is3D; //indicates if this is a 3D sound channel group
	public double min3DMultiplier; //in a 3D group, this represents the minimum percentage of volume sound will have at its max distance
	public double threeDRadius;
	public double threeDCutoff;
	public double highPassMin;
	public double highPassMax;
	public string comment;
}

public class AudioConfig
{
	public ChannelGroupConfig[] channelGroups;
	public AudioClipInfo[] audioClips;

	public static AudioConfig Create (string resourcePath)
	{
		TextAsset json = Resources.Load (resourcePath) as TextAsset;
		if (json == null) {
			Debug.LogError ("Failed loading audio config file: " + resourcePath);
			return null;
		}
		
		AudioConfig ret = null;
		
		if (json.text != null) {
			try {
				ret = JsonMapper.ToObject<AudioConfig> (json.text);
			} catch (Exception e) {
				Debug.LogWarning ("Error parsing Json file.");
			}
		}

		if (ret != null)
			ret.WarnOnDuplicates ();

		return ret;
	}

	void WarnOnDuplicates ()
	{
		if (audioClips == null)
			return;
		for (int i = 0; i < audioClips.Length; i++)
			for (int j = i + 1; j < audioClips.Length; j++) {
				if (audioClips [i].id == audioClips [j].id) {
					DEDebug.LogError ("Duplicated audio clip id: " + audioClips [j].id);
				}
			}
	}
}
