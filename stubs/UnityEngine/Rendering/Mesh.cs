// Stand-in for the Unity engine's Mesh and MeshFilter: vertex data kept as set, bounds computed from it.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        int[] tris = new int[0];

        public Mesh() { }
        // Setting the vertices recomputes the bounds, as the engine does.
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); } }
        // Indices must point at vertices already set; otherwise the engine logs an error and keeps the old triangles.
        public int[] triangles
        {
            get => (int[])tris.Clone();
            set
            {
                value = value ?? new int[0];
                foreach (var i in value)
                    if (i < 0 || i >= verts.Length) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return; }
                tris = (int[])value.Clone();
            }
        }
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (var v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // World-space box around a local box carried by a transform (used by the renderers' bounds).
        internal static Bounds TransformBounds(Bounds local, Transform t)
        {
            if (t == null) return local;
            Vector3 c = local.center, e = local.extents;
            var b = new Bounds(t.TransformPoint(c), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(t.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return b;
        }
    }

    public class MeshFilter : Component
    {
        Mesh shared;
        bool own;
        public MeshFilter() { }
        public Mesh sharedMesh { get => shared; set { shared = value; own = false; } }
        // Like the engine, reading .mesh gives this filter its own copy of a shared mesh.
        public Mesh mesh
        {
            get
            {
                if (shared == null) { shared = new Mesh(); own = true; }
                else if (!own)
                {
                    var m = new Mesh { name = shared.name + " Instance", vertices = shared.vertices, triangles = shared.triangles, normals = shared.normals, uv = shared.uv };
                    m.bounds = shared.bounds; shared = m; own = true;
                }
                return shared;
            }
            set { shared = value; own = true; }
        }
    }
}
