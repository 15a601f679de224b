// Stand-in for the Unity engine's SceneManager and Scene: scenes built by set-ups the host registers by name.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        readonly int h;
        internal Scene(int handle) { h = handle; }
        public int handle => h;
        internal SceneManager.Info info => SceneManager.Get(handle);
        public string name => info?.name;
        public bool isLoaded => info != null && info.loaded;
        public int rootCount => GetRootGameObjects().Length;
        public bool IsValid() => info != null;
        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            if (!IsValid()) return new GameObject[0];
            return Engine.allObjects.Where(g => !g.destroyed && g.transform.parentTr == null && g.sceneHandle == h).ToArray();
        }
        public override int GetHashCode() => handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
    }

    public static class SceneManager
    {
        internal sealed class Info { public int handle; public string name; public bool loaded; }

        internal const int DontDestroyHandle = -1, AssetHandle = -2;
        static readonly List<(string name, Action setup)> registered = new List<(string, Action)>();
        static readonly List<Info> loaded = new List<Info>();
        static readonly Info dontDestroy = new Info { handle = DontDestroyHandle, name = "DontDestroyOnLoad", loaded = true };
        static readonly List<(Info info, LoadSceneMode mode, AsyncOperation op)> pending = new List<(Info, LoadSceneMode, AsyncOperation)>();
        static int nextHandle = 1;
        static Info active, loading;
        static SceneManager() { Reset(); }

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;



        /// <summary>Stand-in API: registers the set-up that builds the named scene; build indices follow registration order.</summary>
        public static void RegisterScene(string name, Action setup)
        {
            int i = registered.FindIndex(r => r.name == name);
            if (i >= 0) registered[i] = (name, setup); else registered.Add((name, setup));
        }

        static readonly Dictionary<int, Info> all = new Dictionary<int, Info>();
        internal static Info Get(int handle) => handle == DontDestroyHandle ? dontDestroy : all.TryGetValue(handle, out var i) ? i : null;
        internal static int CurrentTargetHandle => (loading ?? active)?.handle ?? 0;

        public static int sceneCount => loaded.Count;
        public static Scene GetActiveScene() => new Scene(active?.handle ?? 0);
        public static bool SetActiveScene(Scene scene)
        {
            var i = loaded.FirstOrDefault(s => s.handle == scene.handle);
            if (i == null) return false;
            if (i == active) return true;
            var old = GetActiveScene();
            active = i;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(loaded[index].handle);
        public static Scene GetSceneByName(string name) => new Scene(loaded.FirstOrDefault(s => s.name == name)?.handle ?? 0);

        static Info NewInfo(string name, int buildIndex)
        {
            if (buildIndex < 0) buildIndex = registered.FindIndex(r => r.name == name);
            if (name == null) name = buildIndex >= 0 && buildIndex < registered.Count ? registered[buildIndex].name : "";
            var info = new Info { handle = nextHandle++, name = name };
            all[info.handle] = info;
            return info;
        }

        // Loads at the end of the current frame (at once when called outside a frame).
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            var info = NewInfo(sceneName, -1);
            // Calls made inside a frame wait in the pending queue until RunPendingLoads drains it
            // in order; calls made outside a frame replace or add to the loaded scenes before
            // returning, so sceneLoaded has already fired.
            if (EngineLoop.InFrame) pending.Add((info, mode, null));
            else DoLoad(info, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            // A name that was never registered still loads here, as an empty scene with that name,
            // and an operation is returned; Unity logs an error, loads nothing and gives no
            // operation for a scene missing from the build.
            var info = NewInfo(sceneName, -1);
            var op = new AsyncOperation();
            int frames = 0;
            op.work = () =>
            {
                frames++;
                if (frames < 2 || !op.allowSceneActivation) return false;
                DoLoad(info, mode);
                return true;
            };
            op.Start();
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // Only a scene in the loaded list gives an operation. The last loaded scene can be
            // unloaded here, which leaves no active scene, while Unity refuses to unload the last
            // loaded scene.
            var info = loaded.FirstOrDefault(s => s.handle == scene.handle);
            if (info == null) return null;
            var op = new AsyncOperation();
            op.work = () => { Unload(info); return true; };
            op.Start();
            return op;
        }

        static void Unload(Info info)
        {
            if (!loaded.Contains(info)) return;
            foreach (var g in new Scene(info.handle).GetRootGameObjects()) Engine.DestroyNow(g);
            loaded.Remove(info);
            info.loaded = false;
            if (active == info)
            {
                var old = new Scene(info.handle);
                active = loaded.FirstOrDefault();
                if (active != null) activeSceneChanged?.Invoke(old, GetActiveScene());
            }
            try { sceneUnloaded?.Invoke(new Scene(info.handle)); } catch (Exception e) { Engine.ReportException(e); }
        }

        static void DoLoad(Info info, LoadSceneMode mode)
        {
            var oldActive = GetActiveScene();
            if (mode == LoadSceneMode.Single)
                foreach (var s in loaded.ToArray()) Unload(s);
            loaded.Add(info);
            info.loaded = true;
            bool makeActive = mode == LoadSceneMode.Single || active == null;
            if (makeActive) { active = info; Time.LevelLoaded(); }
            var setup = registered.FirstOrDefault(r => r.name == info.name).setup;
            var prevLoading = loading;
            loading = info;
            try { if (setup != null) Engine.Deferred(setup); }
            catch (Exception e) { Engine.ReportException(e); }
            finally { loading = prevLoading; }
            var scene = new Scene(info.handle);
            try
            {
                sceneLoaded?.Invoke(scene, mode);
                if (makeActive) activeSceneChanged?.Invoke(oldActive, scene);
            }
            catch (Exception e) { Engine.ReportException(e); }
        }

        internal static void RunPendingLoads()
        {
            while (pending.Count > 0)
            {
                var (info, mode, _) = pending[0];
                pending.RemoveAt(0);
                DoLoad(info, mode);
            }
        }

        internal static void Reset()
        {
            pending.Clear();
            loaded.Clear();
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
            loading = null;
            all.Clear();
            active = new Info { handle = nextHandle++, name = "", loaded = true };
            all[active.handle] = active;
            loaded.Add(active);
        }
    }
}
