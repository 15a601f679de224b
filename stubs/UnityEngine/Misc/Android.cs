// Stand-in for the Unity engine's Android bridge (AndroidJavaClass, AndroidJavaObject, AndroidJavaRunnable): there is no Java runtime here, calls do nothing and return defaults (an empty Java object where one is asked for); a Java class that a platform stand-in answers for (AndroidJavaStandIn.StaticCalls) gets its static calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    /// <summary>The stand-in's join to platform stand-ins: Java class name → the handler of its static calls (method name, arguments).</summary>
    public static class AndroidJavaStandIn
    {
        public static readonly Dictionary<string, Action<string, object[]>> StaticCalls = new Dictionary<string, Action<string, object[]>>();
    }

    public class AndroidJavaObject : IDisposable
    {
        readonly string className;
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => Empty<T>();
        public void CallStatic(string methodName, params object[] args)
        {
            if (className != null && AndroidJavaStandIn.StaticCalls.TryGetValue(className, out var handler)) handler(methodName, args);
        }
        public T CallStatic<T>(string methodName, params object[] args) => Empty<T>();
        public T GetStatic<T>(string fieldName) => Empty<T>();
        static T Empty<T>() => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("java.lang.Object") : default;
        public IntPtr GetRawObject() => IntPtr.Zero;
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
