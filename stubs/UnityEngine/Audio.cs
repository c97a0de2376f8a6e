// Stands in for Unity's audio: AudioClip, AudioSource, AudioListener and the filters. Nothing is heard.
// An AudioSource "plays" its clip for the clip's length in frame time (a blank clip has length 0, so it
// stops at once unless looping); the filters hold their settings.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
        public int samples { get { return (int)(length * frequency); } }
        public int frequency { get; set; } = 44100;
        public int channels { get; set; } = 2;
        public bool LoadAudioData() { return true; }
    }

    public enum AudioReverbPreset
    {
        Off, Generic, PaddedCell, Room, Bathroom, Livingroom, Stoneroom, Auditorium, Concerthall, Cave, Arena, Hangar,
        CarpetedHallway, Hallway, StoneCorridor, Alley, Forest, City, Mountains, Quarry, Plain, ParkingLot, SewerPipe,
        Underwater, Drugged, Dizzy, Psychotic, User,
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public class AudioSource : Behaviour
    {
        bool playing, paused;
        float startedAt, offset;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }

        float clipLength { get { return clip != null ? clip.length : 0f; } }
        /// <summary>
        /// Pitch only scales how fast elapsed grows and its sign is dropped; in Unity a negative
        /// pitch plays the clip backwards.
        /// </summary>
        float elapsed { get { return paused ? offset : offset + (Time.unscaledTime - startedAt) * Mathf.Abs(pitch); } }

        public bool isPlaying { get { return playing && !paused && clip != null && (loop ? clipLength > 0 : elapsed < clipLength); } }
        /// <summary>Playback position in seconds.</summary>
        public float time
        {
            get
            {
                if (!playing || clipLength <= 0) return 0f;
                float e = elapsed;
                return loop ? e % clipLength : Mathf.Min(e, clipLength);
            }
            set { offset = value; startedAt = Time.unscaledTime; }
        }
        public void Play() { playing = true; paused = false; offset = 0; startedAt = Time.unscaledTime; }
        /// <summary>
        /// The delay is ignored here and playback starts at once; in Unity it delays the start by
        /// that many samples.
        /// </summary>
        public void Play(ulong delay) { Play(); }
        /// <summary>
        /// Plays nothing here; in Unity the clip is heard once over what the source is playing.
        /// </summary>
        public void PlayOneShot(AudioClip c) { }
        public void PlayOneShot(AudioClip c, float volumeScale) { }
        public void Stop() { playing = false; paused = false; offset = 0; }
        public void Pause() { if (playing && !paused) { offset = elapsed; paused = true; } }
        public void UnPause() { if (paused) { paused = false; startedAt = Time.unscaledTime; } }
    }

    public class AudioHighPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
        public float highpassResonanceQ { get; set; } = 1f;
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
        public float lowpassResonanceQ { get; set; } = 1f;
    }

    public class AudioReverbFilter : Behaviour
    {
        public AudioReverbPreset reverbPreset { get; set; } = AudioReverbPreset.User;
        public float dryLevel { get; set; }
        public float room { get; set; }
        public float roomHF { get; set; }
        public float roomLF { get; set; }
        public float decayTime { get; set; } = 1f;
        public float decayHFRatio { get; set; } = 0.5f;
        public float reflectionsLevel { get; set; } = -10000f;
        public float reflectionsDelay { get; set; }
        public float reverbLevel { get; set; }
        public float reverbDelay { get; set; } = 0.04f;
        public float hfReference { get; set; } = 5000f;
        public float lfReference { get; set; } = 250f;
        public float diffusion { get; set; } = 100f;
        public float density { get; set; } = 100f;
    }
}
