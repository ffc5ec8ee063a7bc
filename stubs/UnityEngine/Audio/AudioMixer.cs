// Stands in for UnityEngine.Audio.AudioMixer and AudioMixerGroup: exposed parameters are kept, nothing is heard.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();
        private readonly List<AudioMixerGroup> _groups = new List<AudioMixerGroup>();

        /// <summary>
        /// Takes any name, where Unity gives false for parameters not exposed.
        /// </summary>
        public bool SetFloat(string name, float value) { _parameters[name] = value; return true; }

        public bool GetFloat(string name, out float value) { return _parameters.TryGetValue(name, out value); }

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return _groups.FindAll(g => g.name.StartsWith(subPath ?? "")).ToArray();
        }
    }

    public class AudioMixerGroup : Object
    {
    }
}
