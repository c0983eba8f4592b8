// Stand-in for Unity's AudioSource, AudioClip and AudioListener (the Unity engine can't be had here). No sound; a source plays for its clip's length.
using UnityEngine.Audio;

namespace UnityEngine
{
    public partial class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; } = 44100;
        public int channels { get; private set; } = 1;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>Host-facing: a blank clip of lengthSamples / frequency seconds.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            // The stream argument is ignored, and the clip holds no sample data, only a length.
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    /// <summary>
    /// Plays (isPlaying) for clip.length / |pitch| seconds of unscaled time, held while paused or
    /// while AudioListener.pause (unless ignoreListenerPause); stops when disabled or inactive.
    /// </summary>
    public partial class AudioSource : Behaviour
    {
        AudioClip playingClip;
        bool playing, paused;
        float position, last;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float reverbZoneMix { get; set; } = 1f;
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public bool ignoreListenerPause { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        void Advance()
        {
            float now = Time.unscaledTime;
            if (!isActiveAndEnabled)
            {
                playing = false;
            }
            if (playing && !paused && !(AudioListener.pause && !ignoreListenerPause))
            {
                position += (now - last) * Mathf.Abs(pitch);
                float len = playingClip != null ? playingClip.length : 0f;
                if (position >= len)
                {
                    if (loop && len > 0f) position %= len;
                    else { playing = false; position = 0f; }
                }
            }
            last = now;
        }

        public bool isPlaying
        {
            get { Advance(); return playing && !paused; }
        }

        public float time
        {
            get { Advance(); return position; }
            set { Advance(); position = Mathf.Max(0f, value); }
        }

        public void Play()
        {
            Advance();
            if (clip == null || !isActiveAndEnabled) return;
            playingClip = clip;
            playing = true;
            paused = false;
            position = 0f;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            position = 0f;
        }

        public void Pause()
        {
            Advance();
            paused = true;
        }

        /// <summary>Unity makes a temporary object that plays the clip and is destroyed at its end.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            if (clip == null) return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource s = go.AddComponent<AudioSource>();
            s.clip = clip;
            s.volume = volume;
            s.spatialBlend = 1f;
            s.Play();
            Destroy(go, clip.length);
        }
    }

    public partial class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
