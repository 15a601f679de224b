// Stand-in for the Unity engine's player loop: object registry, engine messages by reflection, coroutines, Invoke, destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> allObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
        internal static readonly List<(Object obj, float time)> pendingDestroys = new List<(Object, float)>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Inv> invokes = new List<Inv>();
        internal static readonly List<AsyncOperation> asyncOps = new List<AsyncOperation>();

        internal sealed class Inv { public MonoBehaviour owner; public string method; public float time, repeat; }

        // ---- reflection ----
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        static IEnumerable<MethodInfo> Methods(Type t, string name)
        {
            for (; t != null && t != typeof(object); t = t.BaseType)
                foreach (var m in t.GetMethods(Flags)) if (m.Name == name && !m.IsGenericMethodDefinition) yield return m;
        }
        // Engine message: no parameter.
        static MethodInfo Message(Type t, string name)
        {
            if (messageCache.TryGetValue((t, name), out var m)) return m;
            m = Methods(t, name).FirstOrDefault(x => x.GetParameters().Length == 0);
            return messageCache[(t, name)] = m;
        }
        internal static MethodInfo FindMethod(Type t, string name, object value)
        {
            MethodInfo zero = null, one = null;
            foreach (var m in Methods(t, name))
            {
                var p = m.GetParameters();
                if (p.Length == 0 && zero == null) zero = m;
                else if (p.Length == 1 && one == null && (value == null || p[0].ParameterType.IsInstanceOfType(value))) one = m;
            }
            return value != null ? one ?? zero : zero ?? one;
        }
        internal static bool HasMessage(Object b, string name) => Message(b.GetType(), name) != null;

        internal static object Call(Object b, string name)
        {
            var m = Message(b.GetType(), name);
            if (m == null) return null;
            return Invoke(b, m, null);
        }
        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { ReportException(e); return null; }
        }
        internal static void ReportException(Exception e)
        {
            EngineLoop.ExceptionCount++;
            Debug.LogException(e);
        }

        // ---- hierarchy helpers ----
        internal static IEnumerable<GameObject> Tree(GameObject g)
        {
            yield return g;
            foreach (var c in g.transform.children.ToArray())
                foreach (var x in Tree(c.gameObject)) yield return x;
        }
        internal static int RootIndex(GameObject g)
        {
            int i = 0, h = g.sceneHandle;
            foreach (var o in allObjects) { if (o == (object)g) return i; if (o.transform.parentTr == null && o.sceneHandle == h) i++; }
            return i;
        }
        internal static void SetRootIndex(GameObject g, int index)
        {
            allObjects.Remove(g);
            int i = 0, h = g.sceneHandle, pos = allObjects.Count;
            for (int k = 0; k < allObjects.Count; k++)
            {
                var o = allObjects[k];
                if (o.transform.parentTr != null || o.sceneHandle != h) continue;
                if (i == index) { pos = k; break; }
                i++;
            }
            allObjects.Insert(pos, g);
        }

        // ---- activation state ----
        internal static int deferDepth;
        internal static readonly List<Component> deferred = new List<Component>();
        // Runs build with Awake/OnEnable held back until it returns, as a scene's objects all exist before their Awake.
        internal static void Deferred(Action build)
        {
            deferDepth++;
            try { build(); }
            finally
            {
                if (--deferDepth == 0)
                {
                    var list = deferred.ToArray();
                    deferred.Clear();
                    foreach (var c in list) { c.deferQueued = false; Refresh(c); }
                }
            }
        }

        internal static void Refresh(Component c)
        {
            if (c.destroyed || c.go == null || c.go.dying) return;
            if (c is MonoBehaviour b && !c.registered) { c.registered = true; behaviours.Add(b); }
            if (deferDepth > 0 && c is MonoBehaviour)
            {
                if (!c.deferQueued) { c.deferQueued = true; deferred.Add(c); }
                return;
            }
            bool goActive = c.go.activeInHierarchy;
            if (!(c is MonoBehaviour mb)) { if (goActive) c.awoken = true; return; }
            if (goActive && !c.awoken)
            {
                c.awoken = true;
                Call(mb, "Awake");
                if (c.destroyed) return;
                goActive = c.go.activeInHierarchy;
            }
            bool want = goActive && mb.enabled;
            if (want && !c.onEnabledCalled)
            {
                c.onEnabledCalled = true;
                if (!c.started && !c.startQueued) { c.startQueued = true; pendingStarts.Add(mb); }
                Call(mb, "OnEnable");
            }
            else if (!want && c.onEnabledCalled)
            {
                c.onEnabledCalled = false;
                Call(mb, "OnDisable");
            }
            if (!c.go.activeInHierarchy) StopCoroutines(mb, x => true);
        }
        internal static void RefreshTree(GameObject g)
        {
            foreach (var x in Tree(g).ToArray())
                foreach (var c in x.components.ToArray()) Refresh(c);
        }

        // ---- destroy ----
        internal static void DestroyNow(Object o)
        {
            if (o == null) return;
            switch (o)
            {
                case GameObject g: DestroyGameObject(g); break;
                case Transform t: Debug.LogError("Can't destroy Transform component of '" + t.name + "'."); break;
                case Component c: DestroyComponent(c); c.go?.components.Remove(c); break;
                case ScriptableObject so:
                    Call(so, "OnDisable"); Call(so, "OnDestroy");
                    so.destroyed = true; ScriptableObject.live.Remove(so); break;
                default: o.destroyed = true; break;
            }
        }
        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour b)
            {
                if (c.onEnabledCalled) { c.onEnabledCalled = false; Call(b, "OnDisable"); }
                if (c.awoken) Call(b, "OnDestroy");
                StopCoroutines(b, x => true);
                invokes.RemoveAll(i => i.owner == b);
                behaviours.Remove(b);
                pendingStarts.Remove(b);
            }
            c.destroyed = true;
        }
        static void DestroyGameObject(GameObject g)
        {
            if (g.destroyed) return;
            var tree = Tree(g).ToArray();
            foreach (var x in tree) x.dying = true;
            foreach (var x in tree)
                foreach (var c in x.components.ToArray())
                    if (c is MonoBehaviour b && c.onEnabledCalled && !c.destroyed) { c.onEnabledCalled = false; Call(b, "OnDisable"); }
            foreach (var x in tree)
            {
                foreach (var c in x.components.ToArray()) DestroyComponent(c);
                x.destroyed = true;
                allObjects.Remove(x);
            }
            g.transform.parentTr?.children.Remove(g.transform);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (owner.destroyed || owner.go == null || !owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine, methodName = methodName };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }
        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            for (int i = coroutines.Count - 1; i >= 0; i--)
            {
                var c = coroutines[i];
                if (c.owner == owner && match(c)) { c.done = true; coroutines.RemoveAt(i); }
            }
        }
        static void Step(Coroutine co)
        {
            co.wait = null;
            while (!co.done)
            {
                if (co.stack.Count == 0) { Finish(co); return; }
                var e = co.stack.Peek();
                bool moved;
                try { moved = e.MoveNext(); }
                catch (Exception ex) { ReportException(ex); Finish(co); return; }
                if (co.done) return;
                if (!moved) { co.stack.Pop(); continue; }
                var y = e.Current;
                // a CustomYieldInstruction is waited on from the next frame, as the engine does; another IEnumerator runs nested
                if (y is IEnumerator inner && !(y is CustomYieldInstruction)) { co.stack.Push(inner); continue; }
                co.wait = y;
                co.yieldFrame = Time.frameCount;
                co.yieldPhase = phase;
                co.yieldFixed = fixedSteps;
                if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                return;
            }
        }
        static void Finish(Coroutine co) { co.done = true; coroutines.Remove(co); }

        internal enum Phase { Other, Fixed, Update, End }
        internal static Phase phase = Phase.Other;
        internal static int fixedSteps;

        static bool Ready(Coroutine co, Phase p)
        {
            var w = co.wait;
            switch (w)
            {
                case WaitForEndOfFrame _: return p == Phase.End && (co.yieldFrame < Time.frameCount || co.yieldPhase != Phase.End);
                case WaitForFixedUpdate _: return p == Phase.Fixed && co.yieldFixed < fixedSteps;
            }
            if (p != Phase.Update || co.yieldFrame >= Time.frameCount) return false;
            switch (w)
            {
                case WaitForSeconds s: return Time.time >= co.resumeAt;
                case CustomYieldInstruction c:
                    try { return !c.keepWaiting; } catch (Exception e) { ReportException(e); return true; }
                case Coroutine c: return c.done;
                case AsyncOperation a: return a.isDone;
                default: return true;
            }
        }
        internal static void RunCoroutines(Phase p)
        {
            phase = p;
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.go.activeInHierarchy) { co.done = true; coroutines.Remove(co); continue; }
                if (Ready(co, p)) Step(co);
            }
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invokes.Add(new Inv { owner = owner, method = method, time = Time.time + Math.Max(0f, time), repeat = repeat });
        }
        internal static void RunInvokes()
        {
            foreach (var inv in invokes.ToArray())
            {
                if (!invokes.Contains(inv)) continue;
                if (inv.owner.destroyed) { invokes.Remove(inv); continue; }
                if (Time.time < inv.time) continue;
                if (inv.repeat > 0f) inv.time += inv.repeat; else invokes.Remove(inv);
                if (!inv.owner.go.activeInHierarchy && inv.repeat > 0f) continue;
                var m = FindMethod(inv.owner.GetType(), inv.method, null);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called."); continue; }
                var r = Invoke(inv.owner, m, m.GetParameters().Length == 0 ? null : new object[] { null });
                if (r is IEnumerator e && inv.owner.go.activeInHierarchy) StartCoroutine(inv.owner, e, inv.method);
            }
        }

        // ---- SendMessage ----
        internal static bool Send(GameObject g, string name, object value)
        {
            bool any = false;
            foreach (var c in g.components.ToArray())
            {
                if (!(c is MonoBehaviour b) || c.destroyed) continue;
                var m = FindMethod(b.GetType(), name, value);
                if (m == null) continue;
                any = true;
                var r = Invoke(b, m, m.GetParameters().Length == 0 ? null : new[] { value });
                if (r is IEnumerator e && g.activeInHierarchy) StartCoroutine(b, e, name);
            }
            return any;
        }

        // ---- frame phases ----
        internal static void RunStarts()
        {
            while (pendingStarts.Count > 0)
            {
                var batch = pendingStarts.ToArray();
                pendingStarts.Clear();
                foreach (var b in batch)
                {
                    b.startQueued = false;
                    if (b.destroyed || b.started) continue;
                    if (!b.isActiveAndEnabled) continue;
                    b.started = true;
                    var r = Call(b, "Start");
                    if (r is IEnumerator e && !b.destroyed && b.go.activeInHierarchy) StartCoroutine(b, e, "Start");
                }
            }
        }
        internal static void Broadcast(string message)
        {
            foreach (var b in behaviours.ToArray())
            {
                if (b.destroyed || !b.started || !b.isActiveAndEnabled) continue;
                if (!HasMessage(b, message)) continue;
                Call(b, message);
            }
        }
        internal static void RunDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = pendingDestroys.Where(d => d.time <= Time.time).ToList();
                if (due.Count == 0) return;
                pendingDestroys.RemoveAll(d => d.time <= Time.time);
                foreach (var d in due) DestroyNow(d.obj);
            }
        }
        internal static void RunAsyncOps()
        {
            foreach (var op in asyncOps.ToArray())
                if (op.Tick()) asyncOps.Remove(op);
        }
    }

    /// <summary>The stand-in's frame loop, driven by the host and by tests.</summary>
    public static class EngineLoop
    {
        /// <summary>Unscaled seconds that one frame advances.</summary>
        public static float FrameStep = 1f / 30f;
        public static bool InFrame { get; private set; }
        public static int ExceptionCount;

        public static void Frame()
        {
            if (InFrame) throw new InvalidOperationException("EngineLoop.Frame called from inside a frame");
            InFrame = true;
            try
            {
                // Each frame advances time by the fixed FrameStep, unlike Unity, where a frame's
                // delta comes from the real time that has passed.
                Time.BeginFrame(FrameStep);
                Engine.phase = Engine.Phase.Other;
                Engine.RunStarts();
                for (int steps = 0; Time.fixedDeltaTime > 0f && Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f; steps++)
                {
                    if (steps >= 50) { Time.SyncFixed(); break; }
                    Time.BeginFixed();
                    Engine.fixedSteps++;
                    Engine.phase = Engine.Phase.Fixed;
                    Engine.Broadcast("FixedUpdate");
                    Physics.Step();
                    Engine.RunCoroutines(Engine.Phase.Fixed);
                    Time.EndFixed();
                }
                Engine.phase = Engine.Phase.Update;
                Engine.RunStarts();
                Engine.Broadcast("Update");
                Engine.RunCoroutines(Engine.Phase.Update);
                Engine.RunInvokes();
                Engine.phase = Engine.Phase.Other;
                Animator.RunAnimators();
                Engine.Broadcast("LateUpdate");
                // End-of-frame coroutines resume straight after LateUpdate because nothing is
                // rendered here, whereas Unity resumes them only after every camera and the GUI
                // have rendered.
                Engine.RunCoroutines(Engine.Phase.End);
                Engine.phase = Engine.Phase.Other;
                // Pending destroys are carried out only after the end-of-frame coroutines have
                // run, whereas Unity finishes them before rendering, and so before
                // WaitForEndOfFrame resumes.
                Engine.RunDestroys();
                Engine.RunAsyncOps();
                SceneManager.RunPendingLoads();
            }
            finally { InFrame = false; Engine.phase = Engine.Phase.Other; }
        }
        /// <summary>Runs build with Awake/OnEnable of the objects it makes held back until it returns (as a scene load does).</summary>
        public static void Batch(Action build) => Engine.Deferred(build);
        /// <summary>Set once Application.Quit or EngineLoop.Quit has run; the host stops on it.</summary>
        public static bool QuitRequested { get; private set; }
        public static void RunFrames(int n) { for (int i = 0; i < n; i++) Frame(); }
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++) { if (done()) return true; Frame(); }
            return done();
        }
        /// <summary>Makes an asleep, prefab-like GameObject: receives no messages, is not found, survives scene loads; Instantiate gives live copies.</summary>
        public static GameObject CreatePrefab(string name)
        {
            var g = new GameObject(name);
            g.prefabRoot = true;
            g.sceneHandle = SceneManager.AssetHandle;
            return g;
        }
        public static void Reset()
        {
            foreach (var g in Engine.allObjects.ToArray()) if (g.transform.parentTr == null) Engine.DestroyNow(g);
            foreach (var so in ScriptableObject.live.ToArray()) so.destroyed = true;
            ScriptableObject.live.Clear();
            Engine.allObjects.Clear(); Engine.behaviours.Clear(); Engine.pendingStarts.Clear(); Engine.pendingDestroys.Clear();
            Engine.coroutines.Clear(); Engine.invokes.Clear(); Engine.asyncOps.Clear();
            Engine.fixedSteps = 0; Engine.deferDepth = 0; Engine.deferred.Clear();
            Time.Reset(); Input.ResetAll();
            SceneManager.Reset();
            Resources.ClearCache();
            PlayerPrefs.Reload();
            ExceptionCount = 0; QuitRequested = false;
        }
        public static void Quit()
        {
            QuitRequested = true;
            Application.RaiseQuitting();
            foreach (var b in Engine.behaviours.ToArray())
                if (!b.destroyed && b.go.activeInHierarchy) Engine.Call(b, "OnApplicationQuit");
            PlayerPrefs.Save();
        }
    }
}
