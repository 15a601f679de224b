// Stand-in for the Unity engine's ParticleSystem: play state, module settings kept on the system, and emitted particles that age with game time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    /// <summary>
    /// Only World is named here. The field's default 0, which is Local in Unity, makes Emit place
    /// particles at the origin, as local space does.
    /// </summary>
    public enum ParticleSystemSimulationSpace { World = 1 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemShapeType { Cone = 4 }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderer() { }
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constant, constantMin, constantMax, curveMultiplier;
            public AnimationCurve curve;
            public MinMaxCurve(float constant) : this() { this.constant = constant; curveMultiplier = 1f; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
            // The value at a time of the particle's life (halfway between the two constants for a random pair).
            internal float Value(float time)
            {
                switch (mode)
                {
                    // A random pair gives its midpoint every time in this stub. Unity picks a
                    // random value between the two constants for each particle.
                    case ParticleSystemCurveMode.TwoConstants: return (constantMin + constantMax) * 0.5f;
                    case ParticleSystemCurveMode.Curve: case ParticleSystemCurveMode.TwoCurves: return curve != null ? curve.Evaluate(time) * curveMultiplier : 0f;
                    default: return constant;
                }
            }
            // The engine's "multiplier": the constant, the larger constant, or the curve multiplier.
            internal float Scale => mode == ParticleSystemCurveMode.Constant ? constant : mode == ParticleSystemCurveMode.TwoConstants ? constantMax : curveMultiplier;
            internal MinMaxCurve WithScale(float v)
            {
                var c = this;
                if (mode == ParticleSystemCurveMode.Constant) c.constant = v;
                else if (mode == ParticleSystemCurveMode.TwoConstants) { float r = constantMax != 0 ? v / constantMax : 0f; c.constantMin *= r; c.constantMax = v; }
                else c.curveMultiplier = v;
                return c;
            }
        }

        public struct MinMaxGradient
        {
            public Color color, colorMin, colorMax;
            public MinMaxGradient(Color color) : this() { this.color = color; }
            /// <summary>
            /// This stub drops the gradient and leaves the colours at their default (all zero).
            /// Unity keeps the gradient and switches the mode to gradient.
            /// </summary>
            public MinMaxGradient(Gradient gradient) : this() { }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct Particle
        {
            public Vector3 position, velocity;
            public float remainingLifetime;
        }

        // Settings of all modules live here; the module structs read and write them.
        [Serializable]
        internal sealed class Settings
        {
            public float duration = 5f;
            public bool loop = true, playOnAwake = true;
            public MinMaxGradient startColor = new MinMaxGradient(Color.white);
            public MinMaxCurve startSize = 1f, startSpeed = 5f, startLifetime = 5f;
            public int maxParticles = 1000;
            public ParticleSystemSimulationSpace simulationSpace;
            public bool emissionEnabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float shapeAngle = 25f, shapeRadius = 1f, shapeLength = 5f;
            public bool colorOverLifetimeEnabled;
            public MinMaxGradient colorOverLifetime = new MinMaxGradient(Color.white);
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            Settings S => ps.settings;
            // As in the engine, the duration can only change on a stopped system with no live particles.
            public float duration
            {
                get => S.duration;
                set
                {
                    if (!ps.isStopped) { Debug.LogError("Setting the duration while system is still playing is not supported. Please wait until the system has stopped and all particles have expired or call Stop with ParticleSystemStopBehavior.StopEmittingAndClear to stop the system."); return; }
                    S.duration = Math.Max(0.05f, value);
                }
            }
            public MinMaxGradient startColor { get => S.startColor; set => S.startColor = value; }
            public MinMaxCurve startSize { get => S.startSize; set => S.startSize = value; }
            public float startSizeMultiplier { get => S.startSize.Scale; set => S.startSize = S.startSize.WithScale(value); }
            public float startSpeedMultiplier { get => S.startSpeed.Scale; set => S.startSpeed = S.startSpeed.WithScale(value); }
            public MinMaxCurve startLifetime { get => S.startLifetime; set => S.startLifetime = value; }
            public float startLifetimeMultiplier { get => S.startLifetime.Scale; set => S.startLifetime = S.startLifetime.WithScale(value); }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.settings.emissionEnabled; set => ps.settings.emissionEnabled = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public ParticleSystemShapeType shapeType { get => ps.settings.shapeType; set => ps.settings.shapeType = value; }
            public float angle { get => ps.settings.shapeAngle; set => ps.settings.shapeAngle = Mathf.Clamp(value, 0f, 90f); }
            public float radius { get => ps.settings.shapeRadius; set => ps.settings.shapeRadius = value; }
            public float length { get => ps.settings.shapeLength; set => ps.settings.shapeLength = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient color { get => ps.settings.colorOverLifetime; set => ps.settings.colorOverLifetime = value; }
        }

        enum State { Untouched, Playing, Paused, Stopped }

        internal Settings settings = new Settings();
        State state;
        float lastClock = float.NaN, playTime;
        List<Particle> particles = new List<Particle>();

        public ParticleSystem() { }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        // Older engine API: the same settings, read and written on the system itself.
        public Color startColor { get => settings.startColor.color; set => settings.startColor = value; }
        public float startSpeed { get => settings.startSpeed.Scale; set => settings.startSpeed = value; }
        public float startLifetime { get => settings.startLifetime.Scale; set => settings.startLifetime = value; }

        public uint randomSeed { get; set; }
        public bool useAutoRandomSeed { get; set; } = true;

        // Play on awake: an untouched system counts as playing from the first look after its object came alive.
        void Wake()
        {
            if (state == State.Untouched && awoken && gameObject != null && gameObject.activeInHierarchy)
            { state = settings.playOnAwake ? State.Playing : State.Stopped; lastClock = Time.time; }
        }

        // Ages the emitted particles by the game time passed since the last look.
        void Advance()
        {
            Wake();
            float now = Time.time;
            float dt = float.IsNaN(lastClock) || now < lastClock ? 0f : now - lastClock;
            if (!(now < lastClock)) lastClock = now; // (the fixed-step clock can lag the frame clock)
            if (state == State.Paused || state == State.Untouched || dt <= 0f) return;
            Age(dt);
        }
        /// <summary>
        /// A playing system here only ages the particles it already holds and never emits over
        /// time, so the emission and shape settings change nothing. In Unity, a playing system with
        /// emission enabled spawns particles at its emission rate.
        /// </summary>
        void Age(float dt)
        {
            if (state == State.Playing) playTime += dt;
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                var p = particles[i];
                p.remainingLifetime -= dt;
                p.position += p.velocity * dt;
                if (p.remainingLifetime <= 0f) particles.RemoveAt(i); else particles[i] = p;
            }
            // A system that does not loop stops once its duration is over and its particles are gone.
            if (state == State.Playing && !settings.loop && playTime >= settings.duration && particles.Count == 0) state = State.Stopped;
        }

        public bool isPlaying { get { Advance(); return state == State.Playing; } }
        public bool isStopped { get { Advance(); return (state == State.Stopped || state == State.Untouched) && particles.Count == 0; } }
        public float time
        {
            get { Advance(); return settings.loop && settings.duration > 0 ? playTime % settings.duration : Math.Min(playTime, settings.duration); }
            set { Advance(); playTime = Math.Max(0f, value); }
        }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren || gameObject == null) { yield return this; yield break; }
            foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) yield return ps;
        }

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.Advance();
                if (ps.state != State.Playing && ps.state != State.Paused) ps.playTime = 0f;
                ps.state = State.Playing; ps.lastClock = Time.time;
            }
        }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        // Emission stops; live particles stay to the end of their life unless cleared.
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.Advance();
                ps.state = State.Stopped; ps.playTime = 0f;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.particles.Clear();
            }
        }

        // Advances the system by t seconds (from the start when restart is set) and leaves it paused, as the engine does.
        public void Simulate(float t, bool withChildren, bool restart)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.Advance();
                if (restart) { ps.particles.Clear(); ps.playTime = 0f; }
                ps.state = State.Playing;
                ps.Age(Math.Max(0f, t));
                ps.state = State.Paused; ps.lastClock = Time.time;
            }
        }

        // Emits particles at once, at the system's position (world space) or origin (local space), with the start values.
        public void Emit(int count)
        {
            Advance();
            var pos = settings.simulationSpace == ParticleSystemSimulationSpace.World && transform != null ? transform.position : Vector3.zero;
            for (int i = 0; i < count && particles.Count < settings.maxParticles; i++)
            {
                float life = settings.startLifetime.Value(0f);
                // Particles are added at rest here, with no velocity from startSpeed, no shape
                // offset, and no start colour or size, so they stay where they were emitted. In
                // Unity, emitted particles move at the start speed along the shape's direction.
                particles.Add(new Particle { position = pos, remainingLifetime = life });
            }
        }

        public int GetParticles(Particle[] buffer)
        {
            Advance();
            int n = Math.Min(buffer.Length, particles.Count);
            for (int i = 0; i < n; i++) buffer[i] = particles[i];
            return n;
        }
        public void SetParticles(Particle[] buffer, int size)
        {
            Advance();
            particles.Clear();
            for (int i = 0; i < Math.Min(size, buffer.Length); i++) if (buffer[i].remainingLifetime > 0f) particles.Add(buffer[i]);
        }
    }
}
