// Stand-in for the Unity engine's Animator and its state data: parameters really stored, the played state and its time kept; no state machine runs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Avatar : Object
    {
        public Avatar() { }
    }

    public struct AnimatorClipInfo
    {
        internal float weightValue;
        public float weight => weightValue;
    }

    public struct AnimatorStateInfo
    {
        internal int nameHash, pathHash;
        internal float normTime;
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == nameHash || h == pathHash; }
        public float normalizedTime => normTime;
    }

    public class Animator : Behaviour
    {
        enum Kind { Float, Int, Bool, Trigger }
        [Serializable]
        sealed class Param { public int hash; public Kind kind; public float f; public int i; public bool b; }

        List<Param> parameters = new List<Param>();
        string stateName;
        float stateTime, spd = 1f, lastClock = float.NaN;

        public Animator() { }

        // A stable name hash of our own (32-bit FNV-1a over the UTF-8 name).
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (byte by in System.Text.Encoding.UTF8.GetBytes(name ?? "")) h = (h ^ by) * 16777619;
            return unchecked((int)h);
        }

        public float speed { get => spd; set { Advance(); spd = value; } }
        public bool applyRootMotion { get; set; }
        public Avatar avatar { get; set; }
        // No skeleton is posed here: the body sits at the object's own position.
        public Vector3 bodyPosition => transform.position;

        // ---- parameters ----
        Param Get(string name, Kind kind, bool create)
        {
            int hash = StringToHash(name);
            var p = parameters.Find(x => x.hash == hash);
            if (p == null && create) { p = new Param { hash = hash, kind = kind }; parameters.Add(p); }
            return p;
        }
        public void SetFloat(string name, float value) => Get(name, Kind.Float, true).f = value;
        // Moves toward the value with the given damping, as the engine's damped setter does.
        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            var p = Get(name, Kind.Float, true);
            p.f = dampTime <= 0f ? value : p.f + (value - p.f) * Mathf.Clamp01(deltaTime / dampTime);
        }
        public float GetFloat(string name) => Get(name, Kind.Float, false)?.f ?? 0f;
        public void SetBool(string name, bool value) => Get(name, Kind.Bool, true).b = value;
        public void SetInteger(string name, int value) => Get(name, Kind.Int, true).i = value;
        // With no state machine to consume it, a trigger stays set.
        public void SetTrigger(string name) => Get(name, Kind.Trigger, true).b = true;

        // ---- the played state ----
        void Advance()
        {
            float now = Time.time;
            if (float.IsNaN(lastClock) || now < lastClock) { lastClock = now; return; }
            float dt = now - lastClock;
            lastClock = now;
            if (isActiveAndEnabled) stateTime += dt * spd;
        }

        // States have no clips here, so a state lasts one second (the engine's length for an empty state).
        public void Play(string stateName)
        {
            Advance();
            if (stateName != this.stateName) stateTime = 0f;
            this.stateName = stateName;
        }

        // Only layer 0 exists here.
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Advance();
            if (layerIndex != 0 || stateName == null) return default;
            return new AnimatorStateInfo { nameHash = StringToHash(stateName), pathHash = StringToHash("Base Layer." + stateName), normTime = stateTime };
        }

        // Back to the controller's start: no state played (parameter values are kept).
        public void Rebind() { stateName = null; stateTime = 0f; lastClock = float.NaN; }

        // One frame of the animator's work that scripts can see: OnAnimatorMove on the object's started scripts.
        // The engine loop calls this after Update.
        internal static void RunAnimators()
        {
            foreach (var a in FindObjectsOfType<Animator>())
            {
                if (!a.isActiveAndEnabled) continue;
                a.Advance();
                foreach (var mb in a.GetComponents<MonoBehaviour>())
                    if (mb.started && mb.isActiveAndEnabled && Engine.HasMessage(mb, "OnAnimatorMove")) Engine.Call(mb, "OnAnimatorMove");
            }
        }
    }
}
