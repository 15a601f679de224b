// Stand-in for the Unity engine's GameObject: components, activation, tags, layers, Find, SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tr;
        internal bool active = true, prefabRoot, dying;
        internal int sceneHandle;
        string tagName = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, components != null && components.Any(t => typeof(RectTransform).IsAssignableFrom(t)))
        {
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            sceneHandle = SceneManager.CurrentTargetHandle;
            tr = rect ? new RectTransform() : new Transform();
            tr.go = this; tr.awoken = true;
            components.Add(tr);
            Engine.allObjects.Add(this);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        /// <summary>
        /// Any value is kept here, unlike Unity, which refuses a layer outside 0 to 31 with an
        /// error.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        /// <summary>
        /// Any tag is stored and compared here, unlike Unity, which raises an error for a tag not
        /// defined in the Tag Manager, in CompareTag and FindWithTag as well.
        /// </summary>
        public string tag { get => tagName; set => tagName = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        public bool CompareTag(string t) => tagName == t;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (tr.parentTr == null ? !prefabRoot : tr.parentTr.gameObject.activeInHierarchy);
        internal bool isPrefab => tr.root.gameObject.prefabRoot;
        public Scene scene => new Scene(tr.root.gameObject.sceneHandle);

        public void SetActive(bool value)
        {
            if (active == value || destroyed || dying) return;
            active = value;
            Engine.RefreshTree(this);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(tr)) return tr;
                if (type != typeof(RectTransform)) throw new InvalidOperationException("A GameObject has exactly one Transform");
                // the engine turns the object's Transform into a RectTransform
                var rt = new RectTransform { go = this, awoken = true };
                rt.SwapIn(tr);
                components[components.IndexOf(tr)] = rt;
                tr.destroyed = true;
                tr = rt;
                return rt;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // Only the first type of each RequireComponent is added, unlike Unity, which also
                // adds the second and third types the attribute can name.
                var need = rc.m_Type0;
                if (need != type && !need.IsAbstract && GetComponent(need) == null) AddComponent(need);
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            JsonUtility.InitSerializedDefaults(c);
            components.Add(c);
            Engine.Refresh(c);
            return c;
        }

        static bool Live(Component c) => !c.destroyed;
        public T GetComponent<T>() { foreach (var c in components) if (c is T t && Live(c)) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c) && Live(c)) return c; return null; }
        public Component GetComponent(string type) { foreach (var c in components) if (Live(c) && (c.GetType().Name == type || c.GetType().FullName == type)) return c; return null; }
        public T[] GetComponents<T>() => components.Where(Live).OfType<T>().ToArray();

        IEnumerable<Component> Down(bool includeInactive)
        {
            foreach (var g in Engine.Tree(this))
                if (includeInactive || g.activeInHierarchy)
                    foreach (var c in g.components) if (Live(c)) yield return c;
        }
        IEnumerable<Component> Up(bool includeInactive)
        {
            for (var t = tr; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.components) if (Live(c)) yield return c;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => Down(includeInactive).OfType<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Down(includeInactive).OfType<T>().ToArray();
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => Up(includeInactive).OfType<T>().FirstOrDefault();

        // ---- find ----
        static IEnumerable<GameObject> LiveActive() => Engine.allObjects.Where(g => !g.destroyed && !g.isPrefab && g.activeInHierarchy);
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains('/'))
            {
                bool rooted = name.StartsWith("/");
                string path = name.TrimStart('/');
                foreach (var g in LiveActive())
                {
                    if (rooted && g.tr.parent != null) continue;
                    var head = path.Split('/')[0];
                    if (g.name != head) continue;
                    var rest = path.Substring(head.Length).TrimStart('/');
                    var t = rest.Length == 0 ? g.tr : g.tr.Find(rest);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return LiveActive().FirstOrDefault(g => g.name == name);
        }
        public static GameObject FindWithTag(string tag) => LiveActive().FirstOrDefault(g => g.tagName == tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);

        // ---- messages ----
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!activeInHierarchy) return; // messages are not sent to inactive objects
            if (!Engine.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
