// Stand-in for the Unity engine's AudioSource, AudioClip and AudioListener: play state and playhead kept against the clock; no sound is made.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        // A blank placeholder clip (no sound is shipped here): no samples, so it lasts 0 seconds.
        public AudioClip() { }
        public int samples { get; private set; }
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
    }

    public class AudioListener : Behaviour
    {
        public AudioListener() { }
        public static float volume { get; set; } = 1f;
        // A paused listener holds every source's playback.
        public static bool pause { get; set; }
    }

    public class AudioSource : Behaviour
    {
        enum State { Untouched, Playing, Stopped }
        State state;
        AudioClip playing, clipField;
        float position, lastClock = float.NaN;

        public AudioSource() { }

        // Changing the clip cuts off what is playing, as in the engine.
        public AudioClip clip { get => clipField; set { if (value != clipField) { Advance(); if (state == State.Playing) state = State.Stopped; position = 0f; } clipField = value; } }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        // Sound runs on real (unscaled) time.
        void Advance()
        {
            if (state == State.Untouched && awoken && isActiveAndEnabled) { state = State.Stopped; if (playOnAwake) Start(); }
            float now = Time.unscaledTime;
            float dt = float.IsNaN(lastClock) || now < lastClock ? 0f : now - lastClock;
            if (!(now < lastClock)) lastClock = now;
            if (state == State.Playing && !isActiveAndEnabled) { state = State.Stopped; position = 0f; } // disabling a source stops it
            if (state != State.Playing || dt <= 0f || AudioListener.pause) return;
            position += dt * Math.Abs(pitch);
            float len = playing != null ? playing.length : 0f;
            if (position >= len)
            {
                if (loop && len > 0f) position %= len;
                else if (!loop) { state = State.Stopped; position = 0f; }
            }
        }
        void Start()
        {
            if (clipField == null) return;
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            playing = clipField; position = 0f; state = State.Playing; lastClock = Time.unscaledTime;
        }

        // Playing until the clip's end (a looping source until stopped).
        public bool isPlaying { get { Advance(); return state == State.Playing; } }

        public void Play() { Advance(); Start(); }
        public void Stop() { Advance(); state = State.Stopped; position = 0f; }
        // A one-shot layers over the source's own playback and leaves its state alone.
        public void PlayOneShot(AudioClip clip) { }
    }
}
