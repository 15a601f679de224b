// Stand-in for the Unity engine's Instantiate copying: a GameObject hierarchy with its components' fields, references remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> copyable = new Dictionary<Type, bool>();
        static readonly Dictionary<Type, bool> plainStruct = new Dictionary<Type, bool>();

        // Instance fields of t and its bases, down to (not including) the engine's own bookkeeping classes.
        internal static FieldInfo[] Fields(Type t)
        {
            if (fieldCache.TryGetValue(t, out var f)) return f;
            var list = new List<FieldInfo>();
            for (var x = t; x != null && x != typeof(object) && x != typeof(Object) && x != typeof(Component) && x != typeof(Transform) && x != typeof(MonoBehaviour); x = x.BaseType)
                foreach (var fi in x.GetFields(Flags)) if (!fi.IsInitOnly || x.Assembly != typeof(Object).Assembly) list.Add(fi);
            return fieldCache[t] = list.ToArray();
        }

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                Object copy;
                try { copy = (Object)Activator.CreateInstance(original.GetType(), true); } catch { copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType()); }
                var map0 = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [original] = copy };
                CopyFields(original, copy, map0);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) { ScriptableObject.live.Add(so); Engine.Call(so, "Awake"); Engine.Call(so, "OnEnable"); }
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component src, Component dst)>();
            var root = CopyTree(srcGo, parent, map, pairs);
            root.name = srcGo.name + "(Clone)";
            var rt = root.transform;
            if (pos.HasValue)
            {
                rt.position = pos.Value; rt.rotation = rot.Value;
            }
            else if (parent == null || worldStays)
            {
                rt.position = srcGo.transform.position; rt.rotation = srcGo.transform.rotation;
            }
            foreach (var (src, dst) in pairs) CopyFields(src, dst, map);
            Engine.RefreshTree(root);
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(src.name, src.transform is RectTransform);
            map[src] = g;
            g.active = src.active;
            g.tag = src.tag;
            g.layer = src.layer;
            g.isStatic = src.isStatic;
            g.hideFlags = src.hideFlags;
            var t = g.transform;
            map[src.transform] = t;
            if (parent != null) { t.parentTr = parent; parent.children.Add(t); }
            t.CopyLocal(src.transform);
            if (t is RectTransform rt && src.transform is RectTransform srt) rt.CopyRect(srt);
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var d = (Component)Activator.CreateInstance(c.GetType(), true);
                d.go = g;
                g.components.Add(d);
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (var ch in src.transform.children)
                if (!ch.destroyed) CopyTree(ch.gameObject, t, map, pairs);
            return g;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            // Every instance field of a copyable type is copied here, including private ones
            // without SerializeField, ones marked NonSerialized and non-serializable structs,
            // while Unity's Instantiate copies only the fields it serializes.
            foreach (var f in Fields(src.GetType()))
            {
                if (f.IsInitOnly && f.FieldType.IsClass && !IsCopyable(f.FieldType)) continue;
                if (!Copy(f.GetValue(src), f.FieldType, map, out var v)) continue;
                f.SetValue(dst, v);
            }
        }

        static bool IsCopyable(Type t)
        {
            if (copyable.TryGetValue(t, out var r)) return r;
            copyable[t] = true; // cycle guard
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) r = true;
            else if (typeof(Delegate).IsAssignableFrom(t)) r = false;
            else if (t.IsArray) r = t.GetArrayRank() == 1 && IsCopyable(t.GetElementType());
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) r = IsCopyable(t.GetGenericArguments()[0]);
            else r = t.IsClass && !t.IsAbstract && !JsonUtility.IsSystem(t) && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(IDictionary).IsAssignableFrom(t);
            return copyable[t] = r;
        }
        static bool IsPlainStruct(Type t)
        {
            if (t.IsPrimitive || t.IsEnum) return true;
            if (plainStruct.TryGetValue(t, out var r)) return r;
            plainStruct[t] = true;
            r = true;
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.FieldType.IsValueType || !IsPlainStruct(f.FieldType)) { r = false; break; }
            return plainStruct[t] = r;
        }

        // Copies one value as the engine would: objects in the copied hierarchy remapped, serializable data deep, the rest kept.
        static bool Copy(object v, Type declared, Dictionary<object, object> map, out object result)
        {
            result = v;
            if (v == null) return IsCopyable(declared) || declared == typeof(object) || declared.IsInterface;
            var t = v.GetType();
            if (v is Object o) { if (map.TryGetValue(o, out var m)) result = m; return true; }
            if (t.IsValueType)
            {
                if (IsPlainStruct(t)) return true;
                var box = RuntimeHelpers.GetUninitializedObject(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (Copy(f.GetValue(v), f.FieldType, map, out var fv)) f.SetValue(box, fv); else f.SetValue(box, f.GetValue(v));
                result = box;
                return true;
            }
            if (t == typeof(string)) return true;
            if (!IsCopyable(t)) return false;
            // A plain serializable object reached through several fields is copied once and shared
            // by them here, while Unity's serializer, outside SerializeReference, gives each field
            // its own copy.
            if (map.TryGetValue(v, out var done)) { result = done; return true; }
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                var et = t.GetElementType();
                for (int i = 0; i < a.Length; i++) { Copy(a.GetValue(i), et, map, out var ev); na.SetValue(ev, i); }
                result = na; return true;
            }
            if (v is IList list && t.IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                var et = t.GetGenericArguments()[0];
                foreach (var e in list) { Copy(e, et, map, out var ev); nl.Add(ev); }
                result = nl; return true;
            }
            object n;
            try { n = Activator.CreateInstance(t, true); } catch { n = RuntimeHelpers.GetUninitializedObject(t); }
            map[v] = n;
            CopyFields(v, n, map);
            result = n; return true;
        }
    }
}
