// Stand-in for the Unity engine's Material and MaterialPropertyBlock: a material's named properties are kept in a store, so Get returns what Set stored; a property block keeps nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    // Property store of Material and MaterialPropertyBlock, keyed by Shader.PropertyToID (lists, so copies of objects carry it).
    [System.Serializable]
    internal sealed class PropertyStore
    {
        List<int> ids = new List<int>();
        List<object> vals = new List<object>();
        public PropertyStore() { }
        public PropertyStore(PropertyStore other) { ids.AddRange(other.ids); vals.AddRange(other.vals); }
        public void Set(int id, object v) { int i = ids.IndexOf(id); if (i >= 0) vals[i] = v; else { ids.Add(id); vals.Add(v); } }
        public T Get<T>(int id, T fallback) { int i = ids.IndexOf(id); return i >= 0 && vals[i] is T t ? t : fallback; }
    }

    public class Material : Object
    {
        internal PropertyStore props = new PropertyStore();
        static readonly int ColorId = Shader.PropertyToID("_Color");

        public Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            if (source == null) return;
            shader = source.shader; name = source.name; renderQueue = source.renderQueue;
            props = new PropertyStore(source.props); mainTextureOffset = source.mainTextureOffset;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }
        public Vector2 mainTextureOffset { get; set; }

        public void SetFloat(string name, float v) => props.Set(Shader.PropertyToID(name), v);
        public float GetFloat(string name) => props.Get(Shader.PropertyToID(name), 0f);
        public void SetColor(string name, Color v) => SetColor(Shader.PropertyToID(name), v);
        public void SetColor(int id, Color v) => props.Set(id, v);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => props.Get(id, id == ColorId ? Color.white : new Color(0, 0, 0, 0));
        public void SetVector(string name, Vector4 v) => props.Set(Shader.PropertyToID(name), v);
        public void SetTexture(string name, Texture v) => props.Set(Shader.PropertyToID(name), v);
    }

    public sealed class MaterialPropertyBlock
    {
        public MaterialPropertyBlock() { }
        /// <summary>
        /// This stub keeps nothing set on a block, and Renderer.SetPropertyBlock ignores the block
        /// too, so the colour has no effect. In Unity the block stores the colour, and a renderer
        /// given the block draws with it.
        /// </summary>
        public void SetColor(int id, Color v) { }
    }
}
