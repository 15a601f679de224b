// Stand-in for the Unity engine's Physics: ray/sphere/box casts and overlaps against the colliders of active objects, and a simple fixed step (rigidbody motion, ground push-out, trigger and collision messages).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;

        static readonly bool[,] ignoredLayers = new bool[32, 32];
        static readonly HashSet<(Collider, Collider)> ignoredPairs = new HashSet<(Collider, Collider)>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) { Debug.LogError("Layer numbers must be between 0 and 31"); return; }
            ignoredLayers[layer1, layer2] = ignoredLayers[layer2, layer1] = ignore;
        }

        // ---- queries ----
        static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.Live || (layerMask & (1 << (c.gameObject.layer & 31))) == 0) continue;
                if (c.isTrigger && !triggers) continue;
                yield return c;
            }
        }
        // All hits of a sphere (r = 0: a ray) swept along dir, sorted by distance; keepStarting keeps shapes touched at the start (distance 0).
        static List<RaycastHit> Sweep(Vector3 origin, Vector3 dir, float r, float maxDistance, int layerMask, QueryTriggerInteraction q, bool keepStarting)
        {
            var list = new List<RaycastHit>();
            if (dir.sqrMagnitude < 1e-12f) return list;
            Vector3 d = dir.normalized;
            if (float.IsNaN(maxDistance) || maxDistance < 0f) return list;
            foreach (var c in Candidates(layerMask, q))
            {
                if (!c.Cast(origin, d, maxDistance, r, out float t, out Vector3 n, out Vector3 p)) continue;
                if (t < 0f)
                {
                    if (!keepStarting) continue;
                    list.Add(new RaycastHit { m_Collider = c, distance = 0f, point = Vector3.zero, normal = -d });
                }
                else list.Add(new RaycastHit { m_Collider = c, distance = t, point = p, normal = n });
            }
            // All hits are sorted by distance here, so RaycastAll, RaycastNonAlloc and
            // SphereCastAll return nearest first, while Unity gives those results in no set order.
            list.Sort((a, b) => a.distance.CompareTo(b.distance));
            return list;
        }
        static bool First(List<RaycastHit> hits, out RaycastHit hit)
        {
            hit = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Sweep(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false).Count > 0;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(Sweep(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Sweep(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false).ToArray();
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(Sweep(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false), results);
        static int Fill<T>(List<T> hits, T[] results) { int n = Math.Min(hits.Count, results.Length); hits.CopyTo(0, results, 0, n); return n; }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(Sweep(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Sweep(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        // A box cast is swept as each collider's world bounds grown by the box's half extents (orientation ignored).
        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation = default, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => BoxSweep(center, halfExtents, direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
        static List<RaycastHit> BoxSweep(Vector3 center, Vector3 halfExtents, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q, bool keepStarting)
        {
            var list = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f) return list;
            Vector3 d = direction.normalized, he = Collider.Abs(halfExtents);
            foreach (var c in Candidates(layerMask, q))
            {
                Bounds b = c.bounds;
                if (!Collider.CastBox(b.center, Quaternion.identity, b.extents + he, center, d, maxDistance, 0f, out float t, out Vector3 n, out Vector3 p)) continue;
                if (t < 0f) { if (keepStarting) list.Add(new RaycastHit { m_Collider = c, distance = 0f, point = Vector3.zero, normal = -d }); continue; }
                list.Add(new RaycastHit { m_Collider = c, distance = t, normal = n, point = b.ClosestPoint(center + d * t) });
            }
            list.Sort((a, b) => a.distance.CompareTo(b.distance));
            return list;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Candidates(layerMask, queryTriggerInteraction).Where(c => (c.Closest(position) - position).sqrMagnitude <= radius * radius).ToArray();
        // ---- fixed step ----
        enum Kind { Trigger, Collision }
        static readonly Dictionary<(Collider, Collider), Kind> touching = new Dictionary<(Collider, Collider), Kind>();

        /// Called by the engine loop after each FixedUpdate.
        internal static void Step()
        {
            float dt = Time.fixedDeltaTime;
            foreach (var rb in Object.FindObjectsOfType<Rigidbody>()) rb.Integrate(dt, gravity);

            var cols = Object.FindObjectsOfType<Collider>().Where(c => c.Live).ToArray();
            var bodies = cols.Select(c => c.attachedRigidbody).ToArray();
            var boxes = cols.Select(c => c.bounds).ToArray();
            var now = new Dictionary<(Collider, Collider), Kind>();
            for (int i = 0; i < cols.Length; i++)
                for (int j = i + 1; j < cols.Length; j++)
                {
                    Collider a = cols[i], b = cols[j]; Rigidbody ra = bodies[i], rb = bodies[j];
                    if (ra == null && rb == null) continue;
                    if ((object)ra == rb) continue;
                    if (ignoredLayers[a.gameObject.layer & 31, b.gameObject.layer & 31] || ignoredPairs.Contains((a, b))) continue;
                            if (!boxes[i].Intersects(boxes[j]) || !Touch(a, b, boxes[i], boxes[j])) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
                    now[(a, b)] = trigger ? Kind.Trigger : Kind.Collision;
                    if (!trigger)
                    {
                        // A pair of dynamic bodies is reported as a collision, but neither body is
                        // pushed apart, unlike Unity, which separates both of them.
                        if (ra != null && !ra.isKinematic && (rb == null || rb.isKinematic)) PushOut(a, ra, b);
                        else if (rb != null && !rb.isKinematic && (ra == null || ra.isKinematic)) PushOut(b, rb, a);
                    }
                }

            foreach (var kv in now)
            {
                if (!kv.Key.Item1.Live || !kv.Key.Item2.Live) continue;
                bool stay = touching.TryGetValue(kv.Key, out Kind was) && was == kv.Value;
                if (!stay && touching.ContainsKey(kv.Key)) Send(kv.Key.Item1, kv.Key.Item2, was, "Exit");
                Send(kv.Key.Item1, kv.Key.Item2, kv.Value, stay ? "Stay" : "Enter");
            }
            foreach (var kv in touching)
                if (!now.ContainsKey(kv.Key) && kv.Key.Item1.Live && kv.Key.Item2.Live) Send(kv.Key.Item1, kv.Key.Item2, kv.Value, "Exit");
            touching.Clear();
            foreach (var kv in now) touching[kv.Key] = kv.Value;
        }

        // Shapes touch: spheres and capsules by their closest points, boxes and meshes by their bounds.
        static bool Touch(Collider a, Collider b, Bounds ba, Bounds bb)
        {
            if (a is SphereCollider || a is CapsuleCollider) return Near(a, b, ba);
            if (b is SphereCollider || b is CapsuleCollider) return Near(b, a, bb);
            if (a is MeshCollider) return Below(a, bb);
            if (b is MeshCollider) return Below(b, ba);
            return true;
        }
        // A mesh (ground) touches a box when its surface lies under the box's top, within the box's height.
        static bool Below(Collider mesh, Bounds box)
            => mesh.Cast(new Vector3(box.center.x, box.max.y + 0.01f, box.center.z), Vector3.down, box.size.y + 0.02f, 0f, out _, out _, out _);
        static bool Near(Collider round, Collider other, Bounds rb)
        {
            Vector3 c = rb.center; float r;
            if (round is CapsuleCollider cap)
            {
                cap.Segment(out Vector3 s0, out Vector3 s1, out r);
                c = Collider.ClosestOnSegment(s0, s1, other.bounds.center);
                Vector3 q = other.Closest(c);
                c = Collider.ClosestOnSegment(s0, s1, q);
            }
            else r = rb.extents.x;
            if (other is MeshCollider) return other.Cast(c + Vector3.up * (r + 0.01f), Vector3.down, r * 2f + 0.02f, 0f, out _, out _, out _) || other.bounds.Contains(c);
            return (other.Closest(c) - c).sqrMagnitude <= r * r + 1e-6f;
        }
        // Moves a dynamic body out of a static or kinematic collider and stops its motion into it.
        static void PushOut(Collider mover, Rigidbody body, Collider solid)
        {
            Bounds m = mover.bounds, s = solid.bounds; Vector3 push;
            if (solid is MeshCollider)
            {
                Vector3 top = new Vector3(m.center.x, m.max.y, m.center.z);
                if (!solid.Cast(top, Vector3.down, m.size.y + 0.01f, 0f, out float t, out _, out Vector3 p) || t < 0f) return;
                push = new Vector3(0f, p.y - m.min.y, 0f);
                if (push.y <= 0f) return;
            }
            else
            {
                Vector3 dmin = s.max - m.min, dmax = m.max - s.min; push = Vector3.zero; float best = float.PositiveInfinity;
                for (int k = 0; k < 3; k++)
                {
                    if (dmin[k] < best) { best = dmin[k]; push = Vector3.zero; push[k] = dmin[k]; }
                    if (dmax[k] < best) { best = dmax[k]; push = Vector3.zero; push[k] = -dmax[k]; }
                }
                if (best <= 0f) return;
            }
            body.transform.position += push;
            Vector3 n = push.normalized, v = body.velocity;
            float into = Vector3.Dot(v, n);
            // Only the velocity into the surface is removed, so there is no friction or bounce
            // here, unlike Unity, which applies the colliders' physic materials.
            if (into < 0f) body.velocity = v - n * into;
        }

        static void Send(Collider a, Collider b, Kind kind, string phase)
        {
            if (kind == Kind.Trigger) { Deliver(a, "OnTrigger" + phase, b); Deliver(b, "OnTrigger" + phase, a); return; }
            Deliver(a, "OnCollision" + phase, MakeCollision(a, b));
            Deliver(b, "OnCollision" + phase, MakeCollision(b, a));
        }
        static Collision MakeCollision(Collider self, Collider other)
        {
            // Only the other collider is set, unlike Unity, which also fills in contacts, relative
            // velocity and impulse.
            return new Collision { m_Collider = other };
        }

        static readonly Dictionary<(Type, string), MethodInfo> handlers = new Dictionary<(Type, string), MethodInfo>();
        static MethodInfo Handler(Type t, string name, Type argType)
        {
            if (handlers.TryGetValue((t, name), out var m)) return m;
            const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            MethodInfo zero = null;
            for (var k = t; k != null && k != typeof(MonoBehaviour) && m == null; k = k.BaseType)
                foreach (var x in k.GetMethods(f))
                {
                    if (x.Name != name || x.IsGenericMethodDefinition) continue;
                    var p = x.GetParameters();
                    if (p.Length == 1 && p[0].ParameterType.IsAssignableFrom(argType)) { m = x; break; }
                    if (p.Length == 0 && zero == null) zero = x;
                }
            return handlers[(t, name)] = m ?? zero;
        }
        // Engine messages go to every script of the collider's object and of its rigidbody's object (disabled scripts too, as the engine does).
        static void Deliver(Collider self, string message, object arg)
        {
            var targets = new List<GameObject> { self.gameObject };
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
            foreach (var go in targets)
                foreach (var mb in go.GetComponents<MonoBehaviour>())
                {
                    if (mb == null) continue;
                    var m = Handler(mb.GetType(), message, arg.GetType());
                    if (m != null) Engine.Invoke(mb, m, m.GetParameters().Length == 1 ? new[] { arg } : null);
                }
        }
    }
}
