// Stand-in for the Unity engine's legacy animation (Animation, AnimationState, AnimationClip, AnimationEvent): which clips play, their playheads kept against game time; no pose is computed.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public AnimationEvent() { }
        public AnimatorClipInfo animatorClipInfo { get; internal set; }
    }

    public sealed class AnimationClip : Object
    {
        // A blank placeholder clip (no animation data is shipped here); a scene set-up can give its length and wrap mode.
        public AnimationClip() { }
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
        public void SampleAnimation(GameObject go, float time) { }
    }

    [Serializable]
    public sealed class AnimationState
    {
        internal AnimationClip clipRef;
        internal string stateName;
        public AnimationState() { }
        public bool enabled { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float length => clipRef != null ? clipRef.length : 0f;
        public WrapMode wrapMode { get; set; }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        List<AnimationState> states = new List<AnimationState>();
        AnimationClip defaultClip;
        bool touched;
        float lastClock = float.NaN;

        public Animation() { }

        // The default clip; setting it also makes it one of the component's clips.
        public AnimationClip clip { get => defaultClip; set { defaultClip = value; if (value != null && Find(value.name) == null) AddClip(value, value.name); } }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }

        AnimationState Find(string name) => states.Find(s => s.stateName == name);
        public AnimationState this[string name] { get { Advance(); return Find(name); } }
        public AnimationClip GetClip(string name) => Find(name)?.clipRef;
        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) return;
            var s = Find(newName);
            if (s == null) states.Add(new AnimationState { clipRef = clip, stateName = newName, wrapMode = clip.wrapMode });
            else s.clipRef = clip;
        }

        // Moves every playing state on by the game time passed since the last look; a clip that does not
        // loop stops (and rewinds) at its end. Play-automatically starts the default clip once the object is alive.
        void Advance()
        {
            if (!touched && awoken && isActiveAndEnabled)
            {
                touched = true;
                if (playAutomatically && defaultClip != null) { if (Find(defaultClip.name) == null) AddClip(defaultClip, defaultClip.name); Find(defaultClip.name).enabled = true; }
            }
            float now = Time.time;
            if (float.IsNaN(lastClock) || now < lastClock) { lastClock = now; return; }
            float dt = now - lastClock;
            lastClock = now;
            if (dt <= 0f || !isActiveAndEnabled) return;
            foreach (var s in states)
            {
                if (!s.enabled) continue;
                s.time += dt * s.speed;
                var w = s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode;
                if (w == WrapMode.Loop || w == WrapMode.PingPong) continue;
                if (w == WrapMode.ClampForever) { if (s.time > s.length) s.time = s.length; continue; }
                if (s.speed >= 0f ? s.time >= s.length : s.time <= 0f) { s.enabled = false; s.time = 0f; }
            }
        }

        public bool isPlaying { get { Advance(); return states.Exists(s => s.enabled); } }

        public bool Play() => defaultClip != null && Play(defaultClip.name);
        // Plays the named clip and stops the others; a clip already playing is not rewound.
        public bool Play(string animation)
        {
            Advance(); touched = true;
            var s = Find(animation);
            if (s == null) { Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!"); return false; }
            foreach (var o in states) if (o != s) { o.enabled = false; o.time = 0f; }
            s.enabled = true;
            return true;
        }
        public void Stop() { Advance(); touched = true; foreach (var s in states) { s.enabled = false; s.time = 0f; } }

        public IEnumerator GetEnumerator() { Advance(); return states.ToArray().GetEnumerator(); }
    }
}
