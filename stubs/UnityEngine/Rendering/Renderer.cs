// Stand-in for the Unity engine's Renderer family (Renderer, MeshRenderer, SkinnedMeshRenderer, SpriteRenderer): state only, nothing drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        bool instanced; // the materials are this renderer's own copies (made on first access of .material)

        public Renderer() { }
        public bool enabled { get; set; } = true;
        public virtual Bounds bounds => new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.zero);

        public Material sharedMaterial { get => shared.Length > 0 ? shared[0] : null; set { shared = new[] { value }; instanced = false; } }
        // Like the engine, the first access gives this renderer its own copy of the shared material;
        // a renderer without one gets a blank material, as art is a placeholder here.
        public Material material
        {
            get
            {
                if (shared.Length == 0 || shared[0] == null) { shared = new[] { new Material() }; instanced = true; }
                if (!instanced) { var m = new Material(shared[0]); m.name = shared[0].name + " (Instance)"; shared[0] = m; instanced = true; }
                return shared[0];
            }
            set => sharedMaterial = value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) { }
    }

    public class MeshRenderer : Renderer
    {
        public MeshRenderer() { }
        public override Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                var m = mf != null ? mf.sharedMesh : null;
                return m == null ? base.bounds : Mesh.TransformBounds(m.bounds, transform);
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public SkinnedMeshRenderer() { }
        public Mesh sharedMesh { get; set; }
        public override Bounds bounds => sharedMesh == null ? base.bounds : Mesh.TransformBounds(sharedMesh.bounds, transform);
    }

    public class SpriteRenderer : Renderer
    {
        public SpriteRenderer() { }
        public Color color { get; set; } = Color.white;
    }
}
