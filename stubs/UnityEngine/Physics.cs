// Stand-in for the Unity engine (not on these machines): plain physics. Every collider is an axis-aligned box in
// the world (rotation left out); CharacterController.Move, rigidbodies, raycasts, overlaps, triggers and contacts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public enum ForceMode { Force, Acceleration }

    internal struct Box
    {
        public Vector3 min, max;
        public Box(Vector3 center, Vector3 half) { min = center - half; max = center + half; }
        public Box Moved(Vector3 d) => new Box { min = min + d, max = max + d };
        public static float Get(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;

        // Overlap on one axis, with an allowance: a negative eps counts boxes that only touch.
        public bool OverlapsOn(Box o, int axis, float eps) =>
            Get(min, axis) < Get(o.max, axis) - eps && Get(max, axis) > Get(o.min, axis) + eps;
        public bool Overlaps(Box o, float eps) => OverlapsOn(o, 0, eps) && OverlapsOn(o, 1, eps) && OverlapsOn(o, 2, eps);
        public bool Contains(Vector3 p) => p.x > min.x && p.x < max.x && p.y > min.y && p.y < max.y && p.z > min.z && p.z < max.z;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        internal virtual Box WorldBox => new Box(transform.position, Vector3.zero);
        internal bool Counts => enabled && !destroyed && gameObject != null && !gameObject.destroyed && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Box WorldBox
        {
            get
            {
                Vector3 s = Vector3.Scale(size, transform.lossyScale);
                return new Box(transform.TransformPoint(center), new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) * 0.5f);
            }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Box WorldBox
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
                return new Box(transform.TransformPoint(center), new Vector3(r, r, r));
            }
        }
    }

    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }

        internal override Box WorldBox => new Box(transform.position + center, new Vector3(radius, Mathf.Max(height * 0.5f, radius), radius));

        /// <summary>Moves along x and z, then y; a solid box in the way stops that axis at its face.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            if (!Counts) return CollisionFlags.None;
            Vector3 start = transform.position;
            var touched = new List<Collider>();
            var solids = Physics.Solids(gameObject);
            CollisionFlags flags = CollisionFlags.None;
            Vector3 moved = Vector3.zero;
            float[] deltas = { motion.x, motion.z, motion.y };
            int[] axes = { 0, 2, 1 };
            for (int i = 0; i < 3; i++)
            {
                int axis = axes[i];
                float allowed = Physics.Sweep(WorldBox.Moved(moved), axis, deltas[i], solids, touched);
                if (Math.Abs(allowed) < Math.Abs(deltas[i]) - 1e-6f)
                    flags |= axis != 1 ? CollisionFlags.Sides : deltas[i] < 0 ? CollisionFlags.Below : CollisionFlags.Above;
                if (axis == 0) moved.x = allowed; else if (axis == 1) moved.y = allowed; else moved.z = allowed;
            }
            transform.position = start + moved;
            velocity = Time.deltaTime > 0f ? moved / Time.deltaTime : Vector3.zero;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            collisionFlags = flags;
            foreach (Collider c in touched.Distinct())
                Engine.SendMessage(gameObject, "OnControllerColliderHit", new ControllerColliderHit { collider = c });
            return flags;
        }
    }

    public class ControllerColliderHit
    {
        public Collider collider { get; internal set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float maxAngularVelocity { get; set; } = 7f;
        internal Vector3 torque;

        /// <summary>Taken as an acceleration, applied at the next physics step.</summary>
        public void AddRelativeTorque(Vector3 t, ForceMode mode) => torque += transform.rotation * t;
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public struct LayerMask
    {
        public int value { get; set; }
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public const int DefaultRaycastLayers = -5;

        static readonly HashSet<(Collider, Collider)> triggerPairs = new HashSet<(Collider, Collider)>();
        static readonly HashSet<(Collider, Collider)> contactPairs = new HashSet<(Collider, Collider)>();

        internal static IEnumerable<Collider> All() =>
            Engine.Components<Collider>().Where(c => c.Counts).ToList();

        internal static List<Collider> Solids(GameObject except) => All().Where(c => !c.isTrigger && c.gameObject != except).ToList();

        /// <summary>How far a box can go along one axis before a solid's face; the solids it stops at are touched.</summary>
        internal static float Sweep(Box box, int axis, float delta, List<Collider> solids, List<Collider> touched)
        {
            const float eps = 1e-4f;
            float allowed = delta;
            var limits = new List<(Collider, float)>();
            foreach (Collider c in solids)
            {
                Box b = c.WorldBox;
                bool across = true;
                for (int a = 0; a < 3; a++)
                    if (a != axis && !box.OverlapsOn(b, a, eps)) across = false;
                if (!across) continue;
                if (delta > 0f && Box.Get(b.min, axis) >= Box.Get(box.max, axis) - eps)
                {
                    float gap = Mathf.Max(0f, Box.Get(b.min, axis) - Box.Get(box.max, axis));
                    if (gap <= delta) { allowed = Mathf.Min(allowed, gap); limits.Add((c, gap)); }
                }
                else if (delta < 0f && Box.Get(b.max, axis) <= Box.Get(box.min, axis) + eps)
                {
                    float gap = Mathf.Min(0f, Box.Get(b.max, axis) - Box.Get(box.min, axis));
                    if (gap >= delta) { allowed = Mathf.Max(allowed, gap); limits.Add((c, gap)); }
                }
            }
            foreach (var (c, gap) in limits)
                if (Math.Abs(gap - allowed) < eps) touched.Add(c);
            return allowed;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

        /// <summary>The nearest box the ray enters within maxDistance; boxes holding the origin are left out.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            float best = float.PositiveInfinity;
            foreach (Collider c in All())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Box b = c.WorldBox;
                if (b.Contains(ray.origin)) continue;
                float tMin = 0f, tMax = maxDistance;
                bool miss = false;
                for (int a = 0; a < 3 && !miss; a++)
                {
                    float o = Box.Get(ray.origin, a), d = Box.Get(ray.direction, a);
                    float lo = Box.Get(b.min, a), hi = Box.Get(b.max, a);
                    if (Math.Abs(d) < 1e-8f) { miss = o < lo || o > hi; continue; }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d;
                    tMin = Mathf.Max(tMin, Mathf.Min(t1, t2));
                    tMax = Mathf.Min(tMax, Mathf.Max(t1, t2));
                    miss = tMin > tMax;
                }
                if (miss || tMin >= best) continue;
                best = tMin;
                hitInfo = new RaycastHit { collider = c, distance = tMin, point = ray.GetPoint(tMin) };
            }
            return hitInfo.collider != null;
        }

        /// <summary>The colliders whose box comes within radius of center.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return All().Where(c =>
            {
                Box b = c.WorldBox;
                Vector3 p = new Vector3(Mathf.Clamp(position.x, b.min.x, b.max.x), Mathf.Clamp(position.y, b.min.y, b.max.y), Mathf.Clamp(position.z, b.min.z, b.max.z));
                return (p - position).sqrMagnitude <= radius * radius;
            }).ToArray();
        }

        /// <summary>One fixed step: bodies move, then new contacts and trigger overlaps send their messages.</summary>
        internal static void Step(float dt)
        {
            foreach (Rigidbody rb in Engine.Components<Rigidbody>().Where(r => !r.destroyed))
            {
                rb.angularVelocity += rb.torque * dt;
                rb.torque = Vector3.zero;
                if (rb.angularVelocity.magnitude > rb.maxAngularVelocity)
                    rb.angularVelocity = rb.angularVelocity.normalized * rb.maxAngularVelocity;
                if (rb.isKinematic) continue;
                float spin = rb.angularVelocity.magnitude * dt * Mathf.Rad2Deg;
                if (spin > 0f) rb.transform.rotation = Quaternion.AngleAxis(spin, rb.angularVelocity.normalized) * rb.transform.rotation;
                if (rb.useGravity) rb.velocity += gravity * dt;
                MoveBody(rb, rb.velocity * dt);
            }

            var all = All().ToList();
            var movers = all.Where(c => c is CharacterController || c.GetComponent<Rigidbody>() != null).ToList();

            var contacts = new HashSet<(Collider, Collider)>();
            foreach (Collider a in movers.Where(c => !c.isTrigger && c.GetComponent<Rigidbody>() != null))
                foreach (Collider b in all.Where(c => !c.isTrigger && c.gameObject != a.gameObject))
                    if (a.WorldBox.Overlaps(b.WorldBox, -0.01f)) contacts.Add(Key(a, b));
            foreach (var pair in contacts.Where(p => !contactPairs.Contains(p)).ToList())
            {
                Engine.SendMessage(pair.Item1.gameObject, "OnCollisionEnter", new Collision { collider = pair.Item2 });
                Engine.SendMessage(pair.Item2.gameObject, "OnCollisionEnter", new Collision { collider = pair.Item1 });
            }
            contactPairs.Clear();
            contactPairs.UnionWith(contacts);

            var overlaps = new HashSet<(Collider, Collider)>();
            foreach (Collider t in all.Where(c => c.isTrigger))
                foreach (Collider m in movers.Where(c => c.gameObject != t.gameObject))
                    if (t.WorldBox.Overlaps(m.WorldBox, 0f)) overlaps.Add((t, m));
            foreach (var (t, m) in overlaps.Where(p => !triggerPairs.Contains(p)).ToList())
            {
                Engine.SendMessage(t.gameObject, "OnTriggerEnter", m);
                Engine.SendMessage(m.gameObject, "OnTriggerEnter", t);
            }
            foreach (var (t, m) in triggerPairs.Where(p => !overlaps.Contains(p)).ToList())
            {
                if (!t.Counts || !m.Counts) continue;
                Engine.SendMessage(t.gameObject, "OnTriggerExit", m);
                Engine.SendMessage(m.gameObject, "OnTriggerExit", t);
            }
            triggerPairs.Clear();
            triggerPairs.UnionWith(overlaps);
        }

        static (Collider, Collider) Key(Collider a, Collider b) => a.GetHashCode() < b.GetHashCode() ? (a, b) : (b, a);

        static void MoveBody(Rigidbody rb, Vector3 motion)
        {
            Collider own = rb.GetComponent<Collider>();
            if (own == null || own.isTrigger)
            {
                rb.transform.position += motion;
                return;
            }
            var solids = Solids(rb.gameObject);
            var touched = new List<Collider>();
            Vector3 moved = Vector3.zero;
            Vector3 v = rb.velocity;
            for (int axis = 0; axis < 3; axis++)
            {
                float delta = Box.Get(motion, axis);
                float allowed = Sweep(own.WorldBox.Moved(moved), axis, delta, solids, touched);
                bool blocked = Math.Abs(allowed) < Math.Abs(delta) - 1e-6f;
                if (axis == 0) { moved.x = allowed; if (blocked) v.x = 0f; }
                else if (axis == 1) { moved.y = allowed; if (blocked) v = Vector3.zero; }
                else { moved.z = allowed; if (blocked) v.z = 0f; }
            }
            rb.transform.position += moved;
            rb.velocity = v;
        }

        internal static void Clear()
        {
            triggerPairs.Clear();
            contactPairs.Clear();
        }
    }
}
