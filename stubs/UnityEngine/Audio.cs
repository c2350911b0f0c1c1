// Stand-in for Unity's audio (AudioClip, AudioSource, AudioListener): state only, no sound; a clip plays for its length in Time.time.
namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public sealed class AudioClip : Object
    {
        public float length { get; set; }
        public int frequency { get; set; } = 44100;
        public int channels { get; set; } = 1;
        public int samples => (int)(length * frequency);
        public AudioDataLoadState loadState { get; set; } = AudioDataLoadState.Loaded;
        public bool LoadAudioData() { loadState = AudioDataLoadState.Loaded; return true; }
        public bool UnloadAudioData() { loadState = AudioDataLoadState.Unloaded; return true; }
    }

    public sealed class AudioSource : Behaviour
    {
        AudioClip _clip;
        bool playing, paused;
        float start, pausedAt, oneShotEnd;
        public AudioClip clip { get => _clip; set { if (value != _clip) { playing = false; _clip = value; } } }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public float spread { get; set; }
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1;
        public float maxDistance { get; set; } = 500;
        public int priority { get; set; } = 128;
        public AudioRolloffMode rolloffMode { get; set; }

        float Len => _clip == null ? 0 : _clip.length / Mathf.Max(Mathf.Abs(pitch), 1e-4f);
        float Elapsed => Mathf.Max(0, (paused ? pausedAt : Time.time) - start);

        public bool isPlaying
        {
            get
            {
                if (playing && !paused && !loop && Elapsed >= Len) playing = false;
                return (playing && !paused && Time.time >= start) || Time.time < oneShotEnd;
            }
        }

        public float time
        {
            get => !playing || _clip == null || _clip.length <= 0 ? 0 : (Elapsed * Mathf.Abs(pitch)) % _clip.length;
            set => start = (paused ? pausedAt : Time.time) - value / Mathf.Max(Mathf.Abs(pitch), 1e-4f);
        }

        public void Play() => Play(0UL);
        public void Play(ulong delay) => PlayDelayed(delay / 44100f);
        public void PlayDelayed(float delay)
        {
            if (_clip == null) return;
            playing = true; paused = false; start = Time.time + delay;
        }
        public void PlayOneShot(AudioClip c) => PlayOneShot(c, 1);
        /// <summary>
        /// volumeScale is ignored here and nothing is heard; the one-shot only stretches isPlaying
        /// to the clip's length. In Unity the one-shot is played with its volume scaled by
        /// volumeScale.
        /// </summary>
        public void PlayOneShot(AudioClip c, float volumeScale) { if (c != null) oneShotEnd = Mathf.Max(oneShotEnd, Time.time + c.length); }
        public void Stop() { playing = paused = false; oneShotEnd = 0; }
        public void Pause() { if (playing && !paused) { paused = true; pausedAt = Time.time; } }
        public void UnPause() { if (paused) { paused = false; start += Time.time - pausedAt; } }
        void OnEnable() { if (playOnAwake && _clip != null) Play(); }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1;
        /// <summary>
        /// Setting this only stores the flag and sources keep their timing, whereas in Unity
        /// setting it to true pauses the whole audio system.
        /// </summary>
        public static bool pause { get; set; }
    }
}
