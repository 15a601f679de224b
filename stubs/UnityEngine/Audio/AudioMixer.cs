// Stand-in for the Unity engine's audio mixer assets: exposed parameters really stored; groups are plain assets.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        List<string> paramNames = new List<string>();
        List<float> paramValues = new List<float>();

        public AudioMixer() { }

        // Every parameter counts as exposed; one never set reads as 0 dB, the mixer's neutral value.
        public bool SetFloat(string name, float value)
        {
            int i = paramNames.IndexOf(name);
            if (i >= 0) paramValues[i] = value; else { paramNames.Add(name); paramValues.Add(value); }
            return true;
        }
        public bool GetFloat(string name, out float value)
        {
            int i = paramNames.IndexOf(name);
            value = i >= 0 ? paramValues[i] : 0f;
            return true;
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixerGroup() { }
    }
}
