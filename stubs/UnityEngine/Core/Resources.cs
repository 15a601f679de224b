// Stand-in for the Unity engine's Resources: assets read from files under a root folder, blank placeholders otherwise.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>Stand-in API: folder the assets are read from (default: Resources beside the program).</summary>
        public static string RootPath = Path.Combine(AppContext.BaseDirectory, "Resources");

        static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        static readonly string[] textExt = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };

        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        internal static void ClearCache() { cache.Clear(); registered.Clear(); index = null; }

        /// <summary>Stand-in API: makes Load(path) return this asset (e.g. a prefab built by EngineLoop.CreatePrefab).</summary>
        public static void Register(string path, Object asset) { registered[path] = asset; foreach (var k in cache.Keys.Where(k => k.Item1 == path).ToList()) cache.Remove(k); }

        static Dictionary<string, List<string>> index;
        static string indexRoot;
        // Files under the root by lower-case path without extension (asset paths match regardless of case).
        static Dictionary<string, List<string>> Index()
        {
            if (index != null && indexRoot == RootPath) return index;
            index = new Dictionary<string, List<string>>();
            indexRoot = RootPath;
            if (Directory.Exists(RootPath))
                foreach (var f in Directory.GetFiles(RootPath, "*", SearchOption.AllDirectories))
                {
                    var rel = Path.GetRelativePath(RootPath, f).Replace('\\', '/');
                    var key = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length).ToLowerInvariant();
                    if (!index.TryGetValue(key, out var l)) index[key] = l = new List<string>();
                    l.Add(f);
                }
            return index;
        }

        static string FindFile(string path, params string[] exts)
        {
            var full = Path.Combine(RootPath, path.Replace('\\', '/'));
            foreach (var e in exts)
                if (File.Exists(full + e)) return full + e;
            if (Index().TryGetValue(path.Replace('\\', '/').TrimStart('/').ToLowerInvariant(), out var files))
                foreach (var e in exts)
                    foreach (var f in files)
                        if (string.Equals(Path.GetExtension(f), e, StringComparison.OrdinalIgnoreCase)) return f;
            return null;
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            var type = systemTypeInstance ?? typeof(Object);
            var key = (path, type);
            if (registered.TryGetValue(path, out var reg) && reg != null)
            {
                if (type.IsInstanceOfType(reg)) return reg;
                if (reg is GameObject rg && (typeof(Component).IsAssignableFrom(type) || type.IsInterface)) return rg.GetComponent(type);
                return null;
            }
            if (cache.TryGetValue(key, out var hit) && hit != null) return hit;
            var obj = Make(path, type);
            if (obj != null) cache[key] = obj;
            return obj;
        }

        static Object Make(string path, Type type)
        {
            string name = Path.GetFileName(path);
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var json = FindFile(path, ".json", ".asset");
                // An asset of a ScriptableObject base type is read as the subclass its JSON names in "$type".
                var hint = json != null ? TypeHint(File.ReadAllBytes(json)) : null;
                if (hint != null && hint != type && type.IsAssignableFrom(hint)) return Load(path, hint);
                if (type.IsAbstract) return null;
                // A ScriptableObject with no JSON file still gives a blank instance here, where
                // Unity returns null.
                var so = ScriptableObject.Make(type, s =>
                {
                    s.name = name;
                    cache[(path, type)] = s; // so that assets referring back to this one get it
                    if (json != null) JsonUtility.FromJsonOverwrite(File.ReadAllText(json), s);
                });
                so.name = name;
                return so;
            }
            if (type == typeof(Object) || typeof(TextAsset).IsAssignableFrom(type))
            {
                var file = FindFile(path, textExt);
                if (file != null)
                {
                    var bytes = File.ReadAllBytes(file);
                    var soType = type == typeof(Object) && file.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ? TypeHint(bytes) : null;
                    if (soType != null) return Load(path, soType);
                    var filePrefab = type == typeof(Object) ? FilePrefab(path, name) : null;
                    if (filePrefab != null) return filePrefab;
                    return new TextAsset(bytes) { name = name };
                }
                if (typeof(TextAsset).IsAssignableFrom(type)) return null;
                // an untyped load of a name without a file: the folder names the kind of art, else a prefab
                var kind = KindFromFolder(path);
                // Where no file exists, Unity returns null, but this stub builds a placeholder:
                // art of the kind the folder names, or else an empty prefab.
                return kind != null ? Make(path, kind) : MakePrefab(name);
            }
            // A missing GameObject gives a new empty prefab here; Unity returns null.
            if (type == typeof(GameObject)) return FilePrefab(path, name) ?? MakePrefab(name);
            if (typeof(Component).IsAssignableFrom(type))
            {
                // a prefab file's component (a component's value naming its own prefab gets the one on it)
                var file = cache.TryGetValue((path, typeof(GameObject)), out var reading) ? (GameObject)reading : FilePrefab(path, name);
                if (file != null) return typeof(Transform).IsAssignableFrom(type) ? file.transform : file.GetComponent(type);
                var g = MakePrefab(name);
                // Without a prefab file, a component load makes a prefab carrying a new component
                // of that type; Unity returns null.
                return typeof(Transform).IsAssignableFrom(type) ? g.transform : g.AddComponent(type);
            }
            if (type.IsAbstract) return null;
            try
            {
                // Any other concrete type is built blank by its constructor, where Unity returns
                // null for an asset it cannot find.
                var o = (Object)Activator.CreateInstance(type, true);
                o.name = name;
                return o;
            }
            catch (Exception) { return null; }
        }
        static GameObject MakePrefab(string name) => EngineLoop.CreatePrefab(name);

        // Stand-in convention: a .json file whose "$prefab" lists component type names is a prefab with those components.
        static GameObject FilePrefab(string path, string name)
        {
            var file = FindFile(path, ".json");
            if (file == null) return null;
            try
            {
                var node = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllBytes(file)) as System.Text.Json.Nodes.JsonObject;
                if (node == null || !node.TryGetPropertyValue("$prefab", out var list) || !(list is System.Text.Json.Nodes.JsonArray names)) return null;
                var prefab = MakePrefab(name);
                cache[(path, typeof(GameObject))] = prefab;
                foreach (var n in names)
                {
                    // an entry names a component, or is an object naming it in "$type" with its serialized values
                    var values = n as System.Text.Json.Nodes.JsonObject;
                    string typeName = (values != null ? values["$type"] : n).GetValue<string>();
                    var t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes)
                        .FirstOrDefault(x => (x.Name == typeName || x.FullName == typeName) && typeof(Component).IsAssignableFrom(x));
                    if (t != null && prefab.GetComponent(t) == null)
                    {
                        var component = prefab.AddComponent(t);
                        if (values != null) JsonUtility.FromJsonOverwrite(values.ToJsonString(), component);
                    }
                }
                return prefab;
            }
            catch (Exception) { return null; }
        }
        static IEnumerable<Type> LoadableTypes(System.Reflection.Assembly a)
        {
            try { return a.GetTypes(); }
            catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
            catch (Exception) { return new Type[0]; }
        }

        // Stand-in convention: a .json asset loaded without a type names its ScriptableObject class in "$type".
        static Type TypeHint(byte[] bytes)
        {
            try
            {
                var node = System.Text.Json.Nodes.JsonNode.Parse(bytes) as System.Text.Json.Nodes.JsonObject;
                if (node == null || !node.TryGetPropertyValue("$type", out var t) || t == null) return null;
                string n = t.GetValue<string>();
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                    foreach (var x in LoadableTypes(a))
                        if ((x.Name == n || x.FullName == n) && typeof(ScriptableObject).IsAssignableFrom(x)) return x;
            }
            catch (Exception) { }
            return null;
        }
        static readonly (string folder, string type)[] kinds =
        {
            ("materials", "Material"), ("sprites", "Sprite"), ("textures", "Texture2D"), ("audio", "AudioClip"), ("sounds", "AudioClip"), ("music", "AudioClip"),
        };
        static Type KindFromFolder(string path)
        {
            foreach (var seg in path.ToLowerInvariant().Split('/'))
                foreach (var (folder, type) in kinds)
                    if (seg == folder) return typeof(Object).Assembly.GetType("UnityEngine." + type);
            return null;
        }

        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var req = new ResourceRequest();
            req.work = () => { req.result = Load(path, type); return true; };
            req.Start();
            return req;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();
        /// <summary>
        /// Unity's version also returns loaded assets such as materials, textures and text assets;
        /// here only scene objects, ScriptableObjects, and prefab objects with their components are
        /// gathered, not the assets cached by Load.
        /// </summary>
        public static Object[] FindObjectsOfTypeAll(Type type) => Object.FindObjectsOfType(type, true)
            .Concat(Engine.allObjects.Where(g => g.isPrefab && !g.destroyed).SelectMany(g => typeof(GameObject).IsAssignableFrom(type) ? new Object[] { g } : g.components.Where(type.IsInstanceOfType).Cast<Object>()))
            .Distinct().ToArray();

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is freed here and the load cache keeps every asset, whereas Unity unloads
            // assets that nothing references.
            var op = new AsyncOperation();
            op.Start();
            return op;
        }
    }
}
