// Stand-in for Unity's UnityEngine.Audio (AudioMixer, AudioMixerGroup); the Unity engine can't be had here. Exposed parameters are stored.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    /// <summary>A ScriptableObject here so the host can make one with CreateInstance.</summary>
    public partial class AudioMixer : ScriptableObject
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        /// <summary>False (and 0) for a parameter never set.</summary>
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);

        /// <summary>Host-facing: a new group of this mixer, found afterwards by FindMatchingGroups.</summary>
        public AudioMixerGroup AddGroup(string name)
        {
            var g = new AudioMixerGroup { name = name, audioMixer = this };
            groups.Add(g);
            return g;
        }

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return groups.FindAll(g => string.IsNullOrEmpty(subPath) || g.name.Contains(subPath)).ToArray();
        }
    }

    public partial class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }
}
