// Stand-in for Unity physics (UnityEngine): casts and overlaps against one flat ground at y = 0 (layer Physics.groundLayer) and the live colliders' bounds; Rigidbody, colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Casts and overlaps test a flat ground at y = 0 and, for every live collider, a sphere around
    /// its bounds, instead of Unity's exact collider shapes. Rigidbody.Simulate moves bodies by
    /// gravity, drag and velocity, and stops them only at that ground.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    [Flags] public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }

    public partial struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        internal Collider col;
        public Collider collider => col;
    }

    public static class Physics
    {
        /// <summary>The layer of the flat ground at y = 0 (the game's world layer).</summary>
        public static int groundLayer = 11;
        public const int DefaultRaycastLayers = -5, AllLayers = -1;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;
        internal static GameObject ground;
        /// <summary>The ground's collider (an object outside the live world).</summary>
        public static Collider groundCollider
        {
            get
            {
                if (!ground) { ground = new GameObject("Ground", true) { layer = groundLayer }; ground.AddComponent<BoxCollider>().size = new Vector3(1e6f, 0f, 1e6f); }
                return ground.GetComponent<Collider>();
            }
        }

        static bool Takes(Collider c, int mask, QueryTriggerInteraction q) =>
            c && c.enabled && c.gameObject.inWorld && c.gameObject.activeInHierarchy && (mask & (1 << c.gameObject.layer)) != 0
            && (!c.isTrigger || q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
        static IEnumerable<Collider> Colliders(int mask, QueryTriggerInteraction q) =>
            Engine.LiveObjects().SelectMany(g => g.comps.OfType<Collider>()).Where(c => Takes(c, mask, q)).ToArray();

        /// <summary>
        /// Each collider is treated as a sphere around its bounds, unlike Unity, which tests the
        /// true shape. A sphere cast adds the cast radius to that sphere, and the ground is hit
        /// where the swept sphere's bottom reaches y = 0.
        /// </summary>
        static List<RaycastHit> Sweep(Vector3 origin, Vector3 dir, float radius, float maxDistance, int mask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            dir = dir.normalized;
            if (dir.sqrMagnitude == 0f) return hits;
            if ((mask & (1 << groundLayer)) != 0 && dir.y < 0f && origin.y >= radius)
            {
                float d = (origin.y - radius) / -dir.y;
                if (d <= maxDistance) { var c = origin + dir * d; hits.Add(new RaycastHit { point = new Vector3(c.x, 0f, c.z), normal = Vector3.up, distance = d, col = groundCollider }); }
            }
            foreach (var col in Colliders(mask, q))
            {
                col.Sphere(out var center, out var r);
                r += radius;
                var oc = origin - center; float b = Vector3.Dot(oc, dir), c2 = oc.sqrMagnitude - r * r;
                if (c2 <= 0f) continue;
                float disc = b * b - c2;
                if (disc < 0f) continue;
                float dist = -b - Mathf.Sqrt(disc);
                if (dist < 0f || dist > maxDistance) continue;
                var n = (origin + dir * dist - center).normalized;
                hits.Add(new RaycastHit { point = center + n * (r - radius), normal = n, distance = dist, col = col });
            }
            hits.Sort((a, b2) => a.distance.CompareTo(b2.distance));
            return hits;
        }
        static bool First(List<RaycastHit> l, out RaycastHit hit) { hit = l.Count > 0 ? l[0] : default; return l.Count > 0; }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Sweep(origin, direction, 0f, maxDistance, layerMask, q).Count > 0;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => First(Sweep(origin, direction, 0f, maxDistance, layerMask, q), out hitInfo);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, q);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(start, end - start, (end - start).magnitude, layerMask, q);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, q);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => First(Sweep(origin, direction, radius, maxDistance, layerMask, q), out hitInfo);
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => SweepAll(ray.origin, ray.direction, radius, maxDistance, layerMask, q);
        // A cast-all also reports what already overlaps the start (distance 0), as the engine does.
        static RaycastHit[] SweepAll(Vector3 origin, Vector3 dir, float radius, float maxDistance, int mask, QueryTriggerInteraction q)
        {
            var l = Sweep(origin, dir, radius, maxDistance, mask, q);
            foreach (var c in OverlapSphere(origin, radius, mask, q)) if (!l.Any(h => h.col == c)) l.Insert(0, new RaycastHit { point = origin, normal = -dir.normalized, distance = 0f, col = c });
            return l.ToArray();
        }
        static int Fill<T>(T[] found, T[] results) { int n = Math.Min(found.Length, results.Length); Array.Copy(found, results, n); return n; }

        /// <summary>
        /// Overlap uses the same bounding spheres, not the true shapes as Unity does. The ground
        /// counts whenever the sphere reaches down to y = 0, even though it is outside the live
        /// world.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var r = new List<Collider>();
            if ((layerMask & (1 << groundLayer)) != 0 && position.y - radius <= 0f) r.Add(groundCollider);
            foreach (var c in Colliders(layerMask, q)) { c.Sphere(out var ce, out var cr); if ((ce - position).sqrMagnitude <= (cr + radius) * (cr + radius)) r.Add(c); }
            return r.ToArray();
        }
    }


    public partial class Collider : Component
    {
        bool en = true;
        public bool enabled { get => en; set => en = value; }
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, transform.lossyScale);
        /// <summary>
        /// The radius is the largest half-extent, not the half-diagonal, so a box's corners can lie
        /// outside this sphere and go unhit.
        /// </summary>
        internal virtual void Sphere(out Vector3 center, out float radius) { var b = bounds; center = b.center; radius = Mathf.Max(b.extents.x, Mathf.Max(b.extents.y, b.extents.z)); }
    }
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public override Bounds bounds { get { var s = transform.lossyScale; float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); return new Bounds(transform.TransformPoint(center), Vector3.one * 2f * r); } }
    }
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds { get { var s = transform.lossyScale; return new Bounds(transform.TransformPoint(center), new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z))); } }
    }
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        public override Bounds bounds
        {
            get
            {
                var s = transform.lossyScale; var size = Vector3.one * 2f * radius; size[direction] = Mathf.Max(height, 2f * radius);
                return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z))));
            }
        }
    }
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public override Bounds bounds { get { var b = sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one); return new Bounds(transform.TransformPoint(b.center), Vector3.Scale(b.size, transform.lossyScale)); } }
    }


    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool freezeRotation { get; set; }
        public bool detectCollisions { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        bool sleeping;

        /// <summary>
        /// Unity has no such step. Here bodies collide only with the ground at y = 0, and only when
        /// they carry a collider, and never with each other.
        /// </summary>
        internal static void Simulate(float dt)
        {
            foreach (var g in Engine.LiveObjects())
            {
                if (!g.activeInHierarchy) continue;
                foreach (var rb in g.comps.OfType<Rigidbody>().ToArray())
                {
                    if (rb.isKinematic || rb.sleeping) continue;
                    if (rb.useGravity) rb.velocity += Physics.gravity * dt;
                    if (rb.drag > 0f) rb.velocity *= 1f / (1f + rb.drag * dt);
                    var v = rb.velocity; var c = rb.constraints;
                    if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0; if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0; if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
                    var p = rb.position + v * dt;
                    if (p.y < 0f && rb.position.y >= 0f && rb.detectCollisions && rb.GetComponent<Collider>()) { p.y = 0f; v.y = Mathf.Max(0f, v.y); rb.velocity = v; }
                    rb.position = p;
                    if (!rb.freezeRotation && rb.angularVelocity.sqrMagnitude > 0f)
                        rb.rotation = Quaternion.AngleAxis(rb.angularVelocity.magnitude * Mathf.Rad2Deg * dt, rb.angularVelocity) * rb.rotation;
                }
            }
        }
    }

}
