// Stand-in for the Unity engine's ScriptableObject (data objects made by CreateInstance, with Awake/OnEnable) and TextAsset.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> live = new List<ScriptableObject>();
        public ScriptableObject() { }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => Make(type, null);

        internal static ScriptableObject Make(Type type, Action<ScriptableObject> fill)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            JsonUtility.InitSerializedDefaults(so);
            fill?.Invoke(so);
            live.Add(so);
            Engine.Call(so, "Awake");
            Engine.Call(so, "OnEnable");
            return so;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        string cached;
        public TextAsset() : this("") { }
        public TextAsset(string text) { cached = text ?? ""; data = System.Text.Encoding.UTF8.GetBytes(cached); }
        internal TextAsset(byte[] bytes) { data = bytes ?? new byte[0]; }
        public string text => cached ??= DecodeText(data);
        public override string ToString() => text;
        static string DecodeText(byte[] b)
        {
            int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
            return System.Text.Encoding.UTF8.GetString(b, skip, b.Length - skip);
        }
    }
}
