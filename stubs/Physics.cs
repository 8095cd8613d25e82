// Stand-in for Unity's physics (PhysX): plain axis-aligned boxes, no engine. Collider, BoxCollider,
// Rigidbody, PhysicMaterial, Physics (gravity, Raycast, OverlapCapsule, IgnoreCollision), RaycastHit,
// Collision and ContactPoint. Each frame one step moves bodies, sets bodies that sink into static
// boxes back on top of them, and sends the trigger and collision messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class PhysicMaterial : Object
    {
        public PhysicMaterial(string name) { this.name = name; }
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;
        [SerializeField] PhysicMaterial m_Material;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public PhysicMaterial material { get => m_Material; set => m_Material = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);
        internal bool Live => m_Enabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Size = Vector3.one;
        public Vector3 size { get => m_Size; set => m_Size = value; }
        /// <summary>Axis-aligned at the object's world position; rotation and scale are not applied.</summary>
        public override Bounds bounds => new Bounds(transform.position, m_Size);
    }

    public class Rigidbody : Component
    {
        [SerializeField] float m_Mass = 1f;
        [SerializeField] bool m_IsKinematic;
        Vector3 m_Velocity;

        public Vector3 velocity { get => m_Velocity; set => m_Velocity = value; }
        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
        public Vector3 position { get => transform.position; set => transform.position = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (m_IsKinematic) return;
            switch (mode)
            {
                // Velocity changes at once here, scaled by Time.deltaTime; Unity stores the force
                // and applies it during the next physics step, so velocity read right after the
                // call is still unchanged there.
                case ForceMode.Force: m_Velocity += force / m_Mass * Time.deltaTime; break;
                case ForceMode.Acceleration: m_Velocity += force * Time.deltaTime; break;
                case ForceMode.Impulse: m_Velocity += force / m_Mass; break;
                case ForceMode.VelocityChange: m_Velocity += force; break;
            }
        }
    }

    public struct RaycastHit
    {
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider.attachedRigidbody;
        /// <summary>The other body's object when it has a rigidbody, else the other collider's object.</summary>
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
        public ContactPoint[] contacts { get; internal set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        const float Touch = 1e-3f;

        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static readonly Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>();

        internal static void Reset()
        {
            ignored.Clear();
            touching.Clear();
            gravity = new Vector3(0, -9.81f, 0);
        }

        static (Collider, Collider) Key(Collider a, Collider b) => a.order < b.order ? (a, b) : (b, a);

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (collider1 is null || collider2 is null) return;
            if (ignore) ignored.Add(Key(collider1, collider2));
            else ignored.Remove(Key(collider1, collider2));
        }

        static IEnumerable<Collider> LiveColliders() =>
            Engine.components.OfType<Collider>().Where(c => c.Live).ToList();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            direction = direction.normalized;
            float best = float.MaxValue;
            foreach (var c in LiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Bounds b = c.bounds;
                if (b.Contains(origin)) continue;
                if (!RayBox(origin, direction, b, out float t) || t > maxDistance || t >= best) continue;
                best = t;
                hitInfo = new RaycastHit { collider = c, distance = t };
            }
            return best < float.MaxValue;
        }

        static bool RayBox(Vector3 o, Vector3 d, Bounds b, out float tHit)
        {
            float tMin = 0f, tMax = float.MaxValue;
            tHit = 0f;
            float[] oo = { o.x, o.y, o.z }, dd = { d.x, d.y, d.z };
            float[] lo = { b.min.x, b.min.y, b.min.z }, hi = { b.max.x, b.max.y, b.max.z };
            bool entered = false;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dd[i]) < 1e-8f)
                {
                    if (oo[i] < lo[i] || oo[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - oo[i]) / dd[i], t2 = (hi[i] - oo[i]) / dd[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tMin) { tMin = t1; entered = true; }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            tHit = tMin;
            return entered;
        }

        /// <summary>The capsule is tested as the box around it.</summary>
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers)
        {
            var area = new Bounds((point0 + point1) * 0.5f, Vector3.zero);
            area.Encapsulate(Vector3.Min(point0, point1) - Vector3.one * radius);
            area.Encapsulate(Vector3.Max(point0, point1) + Vector3.one * radius);
            return LiveColliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && Overlaps(c.bounds, area, 0f)).ToArray();
        }

        static bool Overlaps(Bounds a, Bounds b, float slack) =>
            a.min.x <= b.max.x + slack && a.max.x >= b.min.x - slack &&
            a.min.y <= b.max.y + slack && a.max.y >= b.min.y - slack &&
            a.min.z <= b.max.z + slack && a.max.z >= b.min.z - slack;

        internal static void Step(float dt)
        {
            var colliders = LiveColliders().ToList();
            // Gravity is added to every non-kinematic body with no way to turn it off per body,
            // unlike Unity's Rigidbody, whose useGravity setting can disable it.
            var bodies = Engine.components.OfType<Rigidbody>().Where(r => !r.destroyed && r.gameObject.activeInHierarchy && !r.isKinematic).ToList();
            var statics = colliders.Where(c => !c.isTrigger && c.attachedRigidbody is null).ToList();
            foreach (var body in bodies)
            {
                body.velocity += gravity * dt;
                Vector3 move = body.velocity * dt;
                body.position += move;
                // Bodies are only pushed out of static colliders, never out of one another, unlike
                // PhysX, where two rigidbodies also block each other.
                foreach (var own in colliders.Where(c => !c.isTrigger && c.attachedRigidbody == body))
                    foreach (var s in statics)
                        if (!ignored.Contains(Key(own, s))) Separate(body, own, s, move);
            }

            var now = new Dictionary<(Collider, Collider), bool>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if (ra is null && rb is null) continue;
                    if (ra is not null && ReferenceEquals(ra, rb)) continue;
                    var key = Key(a, b);
                    if (ignored.Contains(key) || !Overlaps(a.bounds, b.bounds, Touch)) continue;
                    now[key] = a.isTrigger || b.isTrigger;
                }

            foreach (var pair in touching.Keys.Except(now.Keys).ToList())
            {
                bool trigger = touching[pair];
                touching.Remove(pair);
                if (pair.Item1.destroyed || pair.Item2.destroyed) continue;
                Notify(pair.Item1, pair.Item2, trigger ? "OnTriggerExit" : "OnCollisionExit", trigger);
            }
            // Only triggers get a Stay message; no OnCollisionStay is ever sent, unlike Unity,
            // which calls it every physics step while two colliders keep touching.
            foreach (var pair in now)
            {
                bool had = touching.ContainsKey(pair.Key);
                touching[pair.Key] = pair.Value;
                if (!had) Notify(pair.Key.Item1, pair.Key.Item2, pair.Value ? "OnTriggerEnter" : "OnCollisionEnter", pair.Value);
                else if (pair.Value) Notify(pair.Key.Item1, pair.Key.Item2, "OnTriggerStay", true);
            }
        }

        /// <summary>Puts a body that sank into a static box on top of it; side and ceiling contacts push it back out.</summary>
        static void Separate(Rigidbody body, Collider own, Collider s, Vector3 move)
        {
            Bounds a = own.bounds, b = s.bounds;
            float ox = Math.Min(a.max.x, b.max.x) - Math.Max(a.min.x, b.min.x);
            float oy = Math.Min(a.max.y, b.max.y) - Math.Max(a.min.y, b.min.y);
            float oz = Math.Min(a.max.z, b.max.z) - Math.Max(a.min.z, b.min.z);
            if (ox <= 0 || oy <= 0 || oz <= 0) return;
            Vector3 v = body.velocity;
            if (a.min.y - move.y >= b.max.y - 0.05f || (oy <= ox && oy <= oz && a.center.y >= b.center.y))
            {
                body.position += new Vector3(0, b.max.y - a.min.y, 0);
                if (v.y < 0) body.velocity = new Vector3(v.x, 0, v.z);
            }
            else if (a.max.y - move.y <= b.min.y + 0.05f)
            {
                body.position -= new Vector3(0, a.max.y - b.min.y, 0);
                if (v.y > 0) body.velocity = new Vector3(v.x, 0, v.z);
            }
            else if (ox <= oz)
            {
                float dir = a.center.x < b.center.x ? -1 : 1;
                body.position += new Vector3(dir * ox, 0, 0);
                if (v.x * dir < 0) body.velocity = new Vector3(0, v.y, v.z);
            }
            else
            {
                float dir = a.center.z < b.center.z ? -1 : 1;
                body.position += new Vector3(0, 0, dir * oz);
                if (v.z * dir < 0) body.velocity = new Vector3(v.x, v.y, 0);
            }
        }

        static void Notify(Collider a, Collider b, string message, bool trigger)
        {
            Deliver(a, b, message, trigger);
            Deliver(b, a, message, trigger);
        }

        /// <summary>To the collider's object and, when the body sits on a parent, to the body's object too.</summary>
        static void Deliver(Collider self, Collider other, string message, bool trigger)
        {
            object arg = other;
            if (!trigger)
            {
                Bounds x = self.bounds, y = other.bounds;
                Vector3 lo = Vector3.Max(x.min, y.min), hi = Vector3.Min(x.max, y.max);
                // The single contact point is the center of the overlap of the two boxes; Unity
                // reports the actual contact points of the collision, often more than one.
                arg = new Collision
                {
                    collider = other,
                    contacts = new[] { new ContactPoint { point = (lo + hi) * 0.5f } }
                };
            }
            if (self.destroyed || other.destroyed) return;
            Engine.Send(self.gameObject, message, arg);
            var body = self.attachedRigidbody;
            if (body is not null && !ReferenceEquals(body.gameObject, self.gameObject) && !body.destroyed) Engine.Send(body.gameObject, message, arg);
        }
    }
}
