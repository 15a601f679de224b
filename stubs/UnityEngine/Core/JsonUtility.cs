// Stand-in for the Unity engine's JsonUtility: JSON by the engine's field rules (public or [SerializeField], no properties).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // Serialized fields: public or [SerializeField], not static, readonly, const or [NonSerialized]; base classes first.
        internal static FieldInfo[] Fields(Type t)
        {
            if (fieldCache.TryGetValue(t, out var r)) return r;
            var chain = new List<Type>();
            for (var x = t; x != null && x != typeof(object) && x != typeof(Object) && x != typeof(MonoBehaviour) && x != typeof(ScriptableObject)
                 && x != typeof(Behaviour) && x != typeof(Component) && x != typeof(ValueType); x = x.BaseType) chain.Insert(0, x);
            var list = new List<FieldInfo>();
            foreach (var x in chain)
                foreach (var f in x.GetFields(Flags))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!Supported(f.FieldType)) continue;
                    list.Add(f);
                }
            return fieldCache[t] = list.ToArray();
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static bool Supported(Type t, bool inCollection = false)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return !inCollection && t.GetArrayRank() == 1 && Supported(t.GetElementType(), true);
            if (IsList(t)) return !inCollection && Supported(t.GetGenericArguments()[0], true);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsPointer) return false;
            if (t.IsGenericType && typeof(IDictionary).IsAssignableFrom(t)) return false;
            if (IsSystem(t)) return false;
            if (t.IsValueType) return t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(Object).Assembly;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        // The engine never leaves a serialized field null on an object it creates: strings, arrays,
        // lists and [Serializable] classes (UnityEvent among them) start out empty.
        internal static void InitSerializedDefaults(object obj, int depth = 0)
        {
            if (obj == null || depth > 7) return;
            foreach (var f in Fields(obj.GetType()))
            {
                if (f.GetValue(obj) != null || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                var t = f.FieldType;
                object v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0)
                    : IsList(t) || (!t.IsValueType && t != typeof(decimal) && !t.IsPrimitive && !t.IsEnum) ? NewInstance(t) : null;
                if (v == null) continue;
                f.SetValue(obj, v);
                if (!t.IsArray && !IsList(t) && t != typeof(string)) InitSerializedDefaults(v, depth + 1);
            }
        }

        internal static bool IsSystem(Type t) => t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System."));

        // ---- writing ----
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var t = obj.GetType();
            if (t.IsPrimitive || t == typeof(string) || t.IsArray || obj is IList) return "{}";
            var sb = new StringBuilder();
            WriteObject(sb, obj, prettyPrint, 0, 0);
            return sb.ToString();
        }
        static void Indent(StringBuilder sb, bool pretty, int level) { if (pretty) { sb.Append('\n'); sb.Append(' ', level * 4); } }
        static void WriteObject(StringBuilder sb, object obj, bool pretty, int level, int depth)
        {
            sb.Append('{');
            bool first = true;
            foreach (var f in Fields(obj.GetType()))
            {
                if (!first) sb.Append(',');
                first = false;
                Indent(sb, pretty, level + 1);
                WriteString(sb, f.Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, level + 1, depth + 1);
            }
            if (!first) Indent(sb, pretty, level);
            sb.Append('}');
        }
        static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int level, int depth)
        {
            if (t == typeof(string)) { WriteString(sb, (string)v ?? ""); return; }
            if (t.IsEnum) { sb.Append(Convert.ToInt64(v, Inv).ToString(Inv)); return; }
            if (t == typeof(bool)) { sb.Append((bool)v ? "true" : "false"); return; }
            if (t == typeof(float)) { WriteFloat(sb, (float)v); return; }
            if (t == typeof(double)) { WriteDouble(sb, (double)v); return; }
            if (t == typeof(char)) { sb.Append(((int)(char)v).ToString(Inv)); return; }
            if (t.IsPrimitive || t == typeof(decimal)) { sb.Append(Convert.ToString(v, Inv)); return; }
            if (typeof(Object).IsAssignableFrom(t))
            {
                var o = v as Object;
                sb.Append("{\"instanceID\":").Append(o != null ? o.GetInstanceID() : 0).Append('}');
                return;
            }
            if (t.IsArray || IsList(t))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                sb.Append('[');
                bool first = true;
                if (v is IList list)
                    foreach (var e in list)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        Indent(sb, pretty, level + 1);
                        WriteValue(sb, e, et, pretty, level + 1, depth);
                    }
                if (!first) Indent(sb, pretty, level);
                sb.Append(']');
                return;
            }
            if (v == null)
            {
                if (depth > 10) { sb.Append("{}"); return; }
                v = NewInstance(t);
            }
            if (depth > 10) { sb.Append("{}"); return; }
            WriteObject(sb, v, pretty, level, depth);
        }
        static void WriteFloat(StringBuilder sb, float f)
        {
            if (float.IsNaN(f) || float.IsInfinity(f)) { sb.Append(float.IsNaN(f) ? "NaN" : f > 0 ? "Infinity" : "-Infinity"); return; }
            sb.Append(f.ToString("R", Inv));
        }
        static void WriteDouble(StringBuilder sb, double d)
        {
            if (double.IsNaN(d) || double.IsInfinity(d)) { sb.Append(double.IsNaN(d) ? "NaN" : d > 0 ? "Infinity" : "-Infinity"); return; }
            sb.Append(d.ToString("R", Inv));
        }
        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (var c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        // ---- reading ----
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            // ScriptableObject types are created and filled here, whereas Unity's FromJson takes
            // only plain classes and structs and refuses every UnityEngine.Object type,
            // ScriptableObject included, leaving FromJsonOverwrite for those.
            if (typeof(Object).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (string.IsNullOrEmpty(json)) return null;
            object obj = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : NewInstance(type);
            var node = Parse(json);
            Fill(obj, node as JsonObject);
            return obj;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite.GetType().IsValueType) throw new ArgumentException("Cannot overwrite a value type");
            Fill(objectToOverwrite, Parse(json) as JsonObject);
        }
        static JsonNode Parse(string json)
        {
            try { return JsonNode.Parse(json, null, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        static object NewInstance(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            try { return Activator.CreateInstance(t, true); } catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        static void Fill(object obj, JsonObject json)
        {
            if (json == null) return;
            foreach (var f in Fields(obj.GetType()))
            {
                if (!json.TryGetPropertyValue(f.Name, out var n)) continue;
                if (Read(n, f.FieldType, f.GetValue(obj), out var v)) f.SetValue(obj, v);
            }
        }

        static bool Read(JsonNode n, Type t, object existing, out object value)
        {
            value = null;
            try
            {
                if (t == typeof(string))
                {
                    if (n == null) return true;
                    value = n is JsonValue sv && sv.GetValueKind() == JsonValueKind.String ? sv.GetValue<string>() : n.ToJsonString();
                    return true;
                }
                if (t.IsPrimitive || t.IsEnum || t == typeof(decimal))
                {
                    if (!(n is JsonValue jv)) return false;
                    value = ReadScalar(jv, t);
                    return value != null;
                }
                if (typeof(Object).IsAssignableFrom(t))
                {
                    // Stand-in extension: an asset reference written as its Resources path is loaded from there.
                    if (n is JsonValue pv && pv.GetValueKind() == JsonValueKind.String) { value = Resources.Load(pv.GetValue<string>(), t); return true; }
                    return false;
                }
                if (t.IsArray || IsList(t))
                {
                    var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                    var items = new List<object>();
                    if (n is JsonArray arr)
                        foreach (var e in arr) { Read(e, et, null, out var ev); items.Add(ev ?? (et.IsValueType ? Activator.CreateInstance(et) : null)); }
                    if (t.IsArray)
                    {
                        var a = Array.CreateInstance(et, items.Count);
                        for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                        value = a;
                    }
                    else
                    {
                        var l = (IList)Activator.CreateInstance(t);
                        foreach (var i in items) l.Add(i);
                        value = l;
                    }
                    return true;
                }
                if (!(n is JsonObject o)) return false;
                var target = existing;
                if (target == null) { target = NewInstance(t); InitSerializedDefaults(target); }
                Fill(target, o);
                value = target;
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidOperationException || e is OverflowException)
            {
                return false;
            }
        }

        static object ReadScalar(JsonValue v, Type t)
        {
            var kind = v.GetValueKind();
            if (t == typeof(bool))
            {
                if (kind == JsonValueKind.True) return true;
                if (kind == JsonValueKind.False) return false;
                if (kind == JsonValueKind.Number) return v.GetValue<JsonElement>().GetDouble() != 0;
                return null;
            }
            double d; long l = 0; bool isLong = false;
            if (kind == JsonValueKind.Number)
            {
                var el = v.GetValue<JsonElement>();
                isLong = el.TryGetInt64(out l);
                d = el.GetDouble();
            }
            else if (kind == JsonValueKind.String)
            {
                var s = v.GetValue<string>();
                if (t.IsEnum && Enum.TryParse(t, s, true, out var ev)) return ev;
                if (s == "NaN") d = double.NaN;
                else if (s == "Infinity") d = double.PositiveInfinity;
                else if (s == "-Infinity") d = double.NegativeInfinity;
                else if (!double.TryParse(s, NumberStyles.Float, Inv, out d)) return null;
                isLong = long.TryParse(s, NumberStyles.Integer, Inv, out l);
            }
            else return null;
            if (!isLong) l = (long)d;
            if (t.IsEnum) return Enum.ToObject(t, l);
            if (t == typeof(float)) return (float)d;
            if (t == typeof(double)) return d;
            if (t == typeof(decimal)) return (decimal)d;
            if (t == typeof(ulong)) return isLong ? (ulong)l : (ulong)d;
            if (t == typeof(char)) return (char)l;
            return Convert.ChangeType(l, t, Inv);
        }
    }
}
