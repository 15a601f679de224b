// Stand-in for the Unity engine's PlayerPrefs: int/float/string values kept in a JSON file under persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.PersistentPathRaw, "PlayerPrefs.json");

        internal static void Reload() { values = null; loadedFrom = null; }

        static Dictionary<string, object> Values
        {
            get
            {
                var path = FilePath;
                if (values != null && loadedFrom == path) return values;
                values = new Dictionary<string, object>();
                loadedFrom = path;
                if (File.Exists(path))
                {
                    try
                    {
                        foreach (var kv in JsonNode.Parse(File.ReadAllText(path)).AsObject())
                        {
                            var o = kv.Value.AsObject();
                            if (o.TryGetPropertyValue("i", out var i)) values[kv.Key] = (int)i;
                            else if (o.TryGetPropertyValue("f", out var f)) values[kv.Key] = (float)f;
                            else if (o.TryGetPropertyValue("s", out var s)) values[kv.Key] = (string)s;
                        }
                    }
                    catch (Exception e) { Debug.LogWarning("PlayerPrefs file unreadable: " + e.Message); }
                }
                return values;
            }
        }

        /// <summary>
        /// Unity also has SetFloat, GetFloat, DeleteKey, DeleteAll and a GetInt without a default,
        /// none of which is declared here, so a float read from the file is kept and saved back but
        /// cannot be read or changed.
        /// </summary>
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void Save()
        {
            var root = new JsonObject();
            foreach (var kv in Values)
                root[kv.Key] = kv.Value switch
                {
                    int i => new JsonObject { ["i"] = i },
                    float f => new JsonObject { ["f"] = f },
                    _ => new JsonObject { ["s"] = (string)kv.Value },
                };
            Directory.CreateDirectory(Application.PersistentPathRaw);
            File.WriteAllText(FilePath, root.ToJsonString());
        }
    }
}
