// Stand-in for the Unity engine's colliders (Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider): world-space shapes from the transform, used by the Physics queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Rigidbody attachedRigidbody => gameObject != null ? gameObject.GetComponentInParent<Rigidbody>() : null;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        internal bool Live => !destroyed && m_Enabled && gameObject != null && gameObject.activeInHierarchy;
        internal static float MaxAbs(Vector3 v) => Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z)));
        internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));

        /// Closest point of the solid shape to p (p itself when inside).
        internal virtual Vector3 Closest(Vector3 p) => bounds.ClosestPoint(p);
        /// Sweeps a sphere of radius r (0 = ray) from o along unit d: t = travel at first touch, n = surface normal, p = touch point.
        /// Returns t = -1 (and true) when the sphere already touches the shape at o.
        internal virtual bool Cast(Vector3 o, Vector3 d, float maxDist, float r, out float t, out Vector3 n, out Vector3 p)
            => CastBox(bounds.center, Quaternion.identity, bounds.extents, o, d, maxDist, r, out t, out n, out p);

        internal static bool CastBox(Vector3 c, Quaternion q, Vector3 e, Vector3 o, Vector3 d, float maxDist, float r, out float t, out Vector3 n, out Vector3 p)
        {
            t = 0; n = Vector3.zero; p = Vector3.zero;
            Quaternion iq = Quaternion.Inverse(q);
            Vector3 lo = iq * (o - c), ld = iq * d, ee = e + new Vector3(r, r, r);
            if (Math.Abs(lo.x) <= ee.x && Math.Abs(lo.y) <= ee.y && Math.Abs(lo.z) <= ee.z)
            {
                t = -1f; p = o; n = -d; return true;
            }
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int axis = -1; float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ld[i]) < 1e-9f) { if (lo[i] < -ee[i] || lo[i] > ee[i]) return false; continue; }
                float t1 = (-ee[i] - lo[i]) / ld[i], t2 = (ee[i] - lo[i]) / ld[i];
                float s = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); s = 1f; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (axis < 0 || tmin < 0f || tmin > maxDist) return false;
            Vector3 ln = Vector3.zero; ln[axis] = sign;
            t = tmin; n = q * ln;
            Vector3 lc = lo + ld * t - ln * r;
            lc = new Vector3(Mathf.Clamp(lc.x, -e.x, e.x), Mathf.Clamp(lc.y, -e.y, e.y), Mathf.Clamp(lc.z, -e.z, e.z));
            p = c + q * lc;
            return true;
        }
        internal static bool CastSphere(Vector3 c, float R, Vector3 o, Vector3 d, float maxDist, float r, out float t, out Vector3 n, out Vector3 p)
        {
            t = 0; n = Vector3.zero; p = Vector3.zero;
            float rr = R + r; Vector3 m = o - c;
            float cc = Vector3.Dot(m, m) - rr * rr;
            if (cc <= 0f) { t = -1f; p = o; n = -d; return true; }
            float b = Vector3.Dot(m, d);
            if (b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            if (t > maxDist) return false;
            n = (o + d * t - c).normalized; p = c + n * R;
            return true;
        }
        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a; float l = Vector3.Dot(ab, ab);
            if (l < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }
        internal static bool CastCapsule(Vector3 a, Vector3 b, float R, Vector3 o, Vector3 d, float maxDist, float r, out float t, out Vector3 n, out Vector3 p)
        {
            t = 0; n = Vector3.zero; p = Vector3.zero;
            float rr = R + r;
            if ((ClosestOnSegment(a, b, o) - o).sqrMagnitude <= rr * rr) { t = -1f; p = o; n = -d; return true; }
            float best = float.PositiveInfinity; Vector3 bn = Vector3.zero, bp = Vector3.zero;
            if (CastSphere(a, R, o, d, maxDist, r, out float t1, out Vector3 n1, out Vector3 p1) && t1 >= 0f && t1 < best) { best = t1; bn = n1; bp = p1; }
            if (CastSphere(b, R, o, d, maxDist, r, out t1, out n1, out p1) && t1 >= 0f && t1 < best) { best = t1; bn = n1; bp = p1; }
            Vector3 ax = b - a; float len = ax.magnitude;
            if (len > 1e-6f)
            {
                Vector3 u = ax / len, m = o - a;
                Vector3 dp = d - u * Vector3.Dot(d, u), mp = m - u * Vector3.Dot(m, u);
                float qa = Vector3.Dot(dp, dp), qb = 2f * Vector3.Dot(dp, mp), qc = Vector3.Dot(mp, mp) - rr * rr;
                float disc = qb * qb - 4f * qa * qc;
                if (qa > 1e-12f && disc >= 0f)
                {
                    float tc = (-qb - (float)Math.Sqrt(disc)) / (2f * qa);
                    float s = Vector3.Dot(m + d * tc, u);
                    if (tc >= 0f && tc <= maxDist && s >= 0f && s <= len && tc < best)
                    {
                        Vector3 hc = o + d * tc, axisPt = a + u * s;
                        best = tc; bn = (hc - axisPt).normalized; bp = axisPt + bn * R;
                    }
                }
            }
            if (float.IsPositiveInfinity(best)) return false;
            t = best; n = bn; p = bp; return true;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center = Vector3.zero, m_Size = Vector3.one;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }
        Vector3 HalfExtents => Vector3.Scale(Abs(m_Size), Abs(transform.lossyScale)) * 0.5f;
        public override Bounds bounds
        {
            get
            {
                Quaternion q = transform.rotation; Vector3 e = HalfExtents;
                Vector3 ax = Abs(q * new Vector3(e.x, 0, 0)), ay = Abs(q * new Vector3(0, e.y, 0)), az = Abs(q * new Vector3(0, 0, e.z));
                return new Bounds(transform.TransformPoint(m_Center), (ax + ay + az) * 2f);
            }
        }
        internal override Vector3 Closest(Vector3 p)
        {
            Quaternion q = transform.rotation; Vector3 c = transform.TransformPoint(m_Center), e = HalfExtents;
            Vector3 l = Quaternion.Inverse(q) * (p - c);
            l = new Vector3(Mathf.Clamp(l.x, -e.x, e.x), Mathf.Clamp(l.y, -e.y, e.y), Mathf.Clamp(l.z, -e.z, e.z));
            return c + q * l;
        }
        internal override bool Cast(Vector3 o, Vector3 d, float maxDist, float r, out float t, out Vector3 n, out Vector3 p)
            => CastBox(transform.TransformPoint(m_Center), transform.rotation, HalfExtents, o, d, maxDist, r, out t, out n, out p);
    }

    public class SphereCollider : Collider
    {
        /// <summary>
        /// Unity exposes this through a public center property, which this stub lacks, so only
        /// serialized data sets it.
        /// </summary>
        [SerializeField] Vector3 m_Center = Vector3.zero;
        [SerializeField] float m_Radius = 0.5f;
        public float radius { get => m_Radius; set => m_Radius = value; }
        Vector3 C => transform.TransformPoint(m_Center);
        float R => Math.Abs(m_Radius) * MaxAbs(transform.lossyScale);
        public override Bounds bounds => new Bounds(C, Vector3.one * (2f * R));
        internal override Vector3 Closest(Vector3 p) { Vector3 c = C, v = p - c; float R0 = R; return v.sqrMagnitude <= R0 * R0 ? p : c + v.normalized * R0; }
        internal override bool Cast(Vector3 o, Vector3 d, float maxDist, float r, out float t, out Vector3 n, out Vector3 p)
            => CastSphere(C, R, o, d, maxDist, r, out t, out n, out p);
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] Vector3 m_Center = Vector3.zero;
        [SerializeField] float m_Radius = 0.5f, m_Height = 2f;
        /// <summary>
        /// Unity exposes this as the direction property, which this stub lacks, so the value stays
        /// at its serialized value (1, the y axis by default).
        /// </summary>
        [SerializeField] int m_Direction = 1;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }
        void Shape(out Vector3 a, out Vector3 b, out float R)
        {
            Vector3 s = Abs(transform.lossyScale);
            int k = Mathf.Clamp(m_Direction, 0, 2);
            float axisScale = s[k], other = 0f;
            for (int i = 0; i < 3; i++) if (i != k) other = Math.Max(other, s[i]);
            R = Math.Abs(m_Radius) * other;
            float half = Math.Max(0f, Math.Abs(m_Height) * axisScale * 0.5f - R);
            Vector3 u = Vector3.zero; u[k] = 1f;
            Vector3 c = transform.TransformPoint(m_Center), w = transform.rotation * u;
            a = c - w * half; b = c + w * half;
        }
        public override Bounds bounds
        {
            get { Shape(out var a, out var b, out var R); var bb = new Bounds(a, Vector3.one * (2f * R)); bb.Encapsulate(new Bounds(b, Vector3.one * (2f * R))); return bb; }
        }
        internal override Vector3 Closest(Vector3 p)
        {
            Shape(out var a, out var b, out var R);
            Vector3 s = ClosestOnSegment(a, b, p), v = p - s;
            return v.sqrMagnitude <= R * R ? p : s + v.normalized * R;
        }
        internal override bool Cast(Vector3 o, Vector3 d, float maxDist, float r, out float t, out Vector3 n, out Vector3 p)
        {
            Shape(out var a, out var b, out var R);
            return CastCapsule(a, b, R, o, d, maxDist, r, out t, out n, out p);
        }
        internal void Segment(out Vector3 a, out Vector3 b, out float R) => Shape(out a, out b, out R);
    }

    public class MeshCollider : Collider
    {
        /// <summary>
        /// There is no convex option here, unlike Unity's MeshCollider, so every mesh is queried as
        /// its bare triangles, never as a convex hull.
        /// </summary>
        [SerializeField] Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        public override Bounds bounds
        {
            get
            {
                if (m_Mesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds lb = m_Mesh.bounds; Vector3 mn = lb.min, mx = lb.max;
                Bounds wb = new Bounds(transform.TransformPoint(mn), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    wb.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? mx.x : mn.x, (i & 2) != 0 ? mx.y : mn.y, (i & 4) != 0 ? mx.z : mn.z)));
                return wb;
            }
        }
        // World-space triangles, bucketed on a grid over the ground plane (x, z); rebuilt when the mesh, its bounds or the transform change.
        // Kept in an object owned by this collider, so a copy made by Instantiate builds its own.
        sealed class Grid
        {
            public MeshCollider owner; public Vector3[] wv; public int[] wt; public List<int>[] cells; public int gx, gz; public float cx, cz;
            public Bounds wb; public int[] stamp; public int stampNo; public Mesh mesh; public Bounds meshBounds; public Matrix4x4 matrix;
        }
        Grid grid;
        Grid Build()
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            var g = grid;
            if (g != null && g.owner == this && g.mesh == m_Mesh && g.wt.Length > 0 && g.meshBounds.Equals(m_Mesh.bounds) && g.matrix == m) return g;
            grid = g = new Grid { owner = this, mesh = m_Mesh, meshBounds = m_Mesh.bounds, matrix = m };
            Vector3[] v = m_Mesh.vertices; g.wt = m_Mesh.triangles; g.wv = new Vector3[v.Length];
            for (int i = 0; i < v.Length; i++) g.wv[i] = m.MultiplyPoint3x4(v[i]);
            g.wb = bounds;
            int n = g.wt.Length / 3; int side = Math.Max(1, Math.Min(128, (int)Math.Sqrt(n / 4.0)));
            g.gx = g.gz = side; g.cx = Math.Max(1e-4f, g.wb.size.x / side); g.cz = Math.Max(1e-4f, g.wb.size.z / side);
            g.cells = new List<int>[side * side]; g.stamp = new int[n];
            for (int k = 0; k < n; k++)
            {
                Vector3 a = g.wv[g.wt[3 * k]], b = g.wv[g.wt[3 * k + 1]], c = g.wv[g.wt[3 * k + 2]];
                Cell(g, Math.Min(a.x, Math.Min(b.x, c.x)), Math.Min(a.z, Math.Min(b.z, c.z)), out int x0, out int z0);
                Cell(g, Math.Max(a.x, Math.Max(b.x, c.x)), Math.Max(a.z, Math.Max(b.z, c.z)), out int x1, out int z1);
                for (int x = x0; x <= x1; x++) for (int z = z0; z <= z1; z++) (g.cells[x + z * g.gx] ??= new List<int>()).Add(k);
            }
            return g;
        }
        static void Cell(Grid g, float x, float z, out int ix, out int iz)
        {
            ix = Math.Clamp((int)Math.Floor((x - g.wb.min.x) / g.cx), 0, g.gx - 1);
            iz = Math.Clamp((int)Math.Floor((z - g.wb.min.z) / g.cz), 0, g.gz - 1);
        }
        // Casts against the mesh's triangles (both faces), each pushed out by the sphere radius along its normal.
        internal override bool Cast(Vector3 o, Vector3 d, float maxDist, float r, out float t, out Vector3 n, out Vector3 p)
        {
            t = 0; n = Vector3.zero; p = Vector3.zero;
            if (m_Mesh == null) return false;
            Grid g = Build();
            Bounds grown = g.wb; grown.Expand(2f * r + 0.001f);
            float enter = 0f;
            if (!grown.Contains(o) && (!grown.IntersectRay(new Ray(o, d), out enter) || enter > maxDist)) return false;
            // the part of the sweep inside the grown bounds, as a rectangle on the grid
            float far = Math.Min(maxDist, Exit(grown, o, d));
            Vector3 s0 = o + d * enter, s1 = o + d * Math.Max(enter, far);
            Cell(g, Math.Min(s0.x, s1.x) - r, Math.Min(s0.z, s1.z) - r, out int x0, out int z0);
            Cell(g, Math.Max(s0.x, s1.x) + r, Math.Max(s0.z, s1.z) + r, out int x1, out int z1);
            if (++g.stampNo == int.MaxValue) { g.stampNo = 1; Array.Clear(g.stamp, 0, g.stamp.Length); }
            float best = float.PositiveInfinity;
            for (int x = x0; x <= x1; x++)
                for (int z = z0; z <= z1; z++)
                {
                    var list = g.cells[x + z * g.gx]; if (list == null) continue;
                    foreach (int k in list)
                    {
                        if (g.stamp[k] == g.stampNo) continue;
                        g.stamp[k] = g.stampNo;
                        Vector3 a = g.wv[g.wt[3 * k]], b = g.wv[g.wt[3 * k + 1]], c = g.wv[g.wt[3 * k + 2]];
                        Vector3 fn = Vector3.Cross(b - a, c - a);
                        if (fn.sqrMagnitude < 1e-16f) continue;
                        fn = fn.normalized;
                        // Turning the normal to face the sweep lets back faces be hit too, unlike
                        // Unity, whose queries skip mesh back faces unless
                        // Physics.queriesHitBackfaces is set.
                        if (Vector3.Dot(fn, d) > 0f) fn = -fn;
                        Vector3 off = fn * r;
                        if (RayTri(o, d, a + off, b + off, c + off, out float tt) && tt >= 0f && tt <= maxDist && tt < best)
                        {
                            best = tt; n = fn; p = o + d * tt - off;
                        }
                    }
                }
            if (float.IsPositiveInfinity(best)) return false;
            t = best; return true;
        }
        // Distance along the ray at which it leaves the box.
        static float Exit(Bounds b, Vector3 o, Vector3 d)
        {
            float tmax = float.PositiveInfinity; Vector3 mn = b.min, mx = b.max;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f) continue;
                float t1 = (mn[i] - o[i]) / d[i], t2 = (mx[i] - o[i]) / d[i];
                tmax = Math.Min(tmax, Math.Max(t1, t2));
            }
            return tmax;
        }
        static bool RayTri(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float t)
        {
            t = 0; Vector3 e1 = b - a, e2 = c - a, pv = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, pv);
            if (Math.Abs(det) < 1e-12f) return false;
            float inv = 1f / det; Vector3 tv = o - a;
            float u = Vector3.Dot(tv, pv) * inv; if (u < 0f || u > 1f) return false;
            Vector3 qv = Vector3.Cross(tv, e1);
            float vv = Vector3.Dot(d, qv) * inv; if (vv < 0f || u + vv > 1f) return false;
            t = Vector3.Dot(e2, qv) * inv; return true;
        }
    }
}
