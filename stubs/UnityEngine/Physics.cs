// Stand-in for the Unity engine: colliders, rigidbodies (moved by their velocity, stopped by solid colliders) and physics queries answered from collider bounds in the x/y plane.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        internal Collision(Collider other) { collider = other; }
        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public T GetComponent<T>() => collider.gameObject.GetComponent<T>();
    }

    public class Collider : Component
    {
        bool _enabled = true;
        public bool enabled { get => _enabled; set => _enabled = value; }
        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        internal virtual Vector3 WorldCenter => transform.position;
        public virtual Bounds bounds => new Bounds(WorldCenter, Vector3.zero);

        internal virtual bool Overlaps(Collider other)
        {
            if (other is SphereCollider s) return s.Overlaps(this);
            Bounds a = bounds, b = other.bounds;
            return a.min.x <= b.max.x && a.max.x >= b.min.x && a.min.y <= b.max.y && a.max.y >= b.min.y;
        }

        internal bool OverlapsCircle(Vector3 c, float r)
        {
            Bounds b = bounds;
            float dx = Math.Max(Math.Max(b.min.x - c.x, 0), c.x - b.max.x), dy = Math.Max(Math.Max(b.min.y - c.y, 0), c.y - b.max.y);
            return dx * dx + dy * dy <= r * r;
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!Physics.IntersectFlat(bounds, ray, out float d) || d > maxDistance) return false;
            hitInfo = Physics.Hit(this, ray, d);
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        public Vector3 center;
        internal override Vector3 WorldCenter => transform.TransformPoint(center);
        public override Bounds bounds
        {
            get
            {
                Vector3 s = Vector3.Scale(size, transform.lossyScale);
                return new Bounds(WorldCenter, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
            }
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        public Vector3 center;
        internal override Vector3 WorldCenter => transform.TransformPoint(center);
        internal float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }
        public override Bounds bounds => new Bounds(WorldCenter, Vector3.one * (2 * WorldRadius));

        internal override bool Overlaps(Collider other)
        {
            if (other is SphereCollider s)
            {
                float r = WorldRadius + s.WorldRadius;
                Vector3 d = WorldCenter - s.WorldCenter;
                return d.x * d.x + d.y * d.y <= r * r;
            }
            return other.OverlapsCircle(WorldCenter, WorldRadius);
        }
    }

    public class Rigidbody : Component
    {
        bool _sleeping, _kinematic;
        public bool detectCollisions = true;
        public Vector3 velocity;
        // A body made kinematic keeps no velocity, as in Unity.
        public bool isKinematic { get => _kinematic; set { _kinematic = value; if (value) velocity = Vector3.zero; } }
        public float mass = 1f;
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void Sleep() { _sleeping = true; }
        public void WakeUp() { _sleeping = false; }
        public bool IsSleeping() => _sleeping;
        public void MovePosition(Vector3 position) { transform.position = position; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        internal static RaycastHit Hit(Collider c, Ray ray, float d)
        {
            Vector3 p = ray.GetPoint(d), n = p - c.bounds.center;
            return new RaycastHit { collider = c, distance = d, point = p, normal = new Vector3(n.x, n.y, 0).normalized };
        }

        internal static bool IntersectFlat(Bounds b, Ray ray, out float distance)
        {
            b.center = new Vector3(b.center.x, b.center.y, 0);
            b.extents = new Vector3(b.extents.x, b.extents.y, float.MaxValue / 4);
            return b.IntersectRay(new Ray(new Vector3(ray.origin.x, ray.origin.y, 0), ray.direction), out distance);
        }

        static IEnumerable<Collider> Query(int layerMask, bool triggers = true) =>
            Engine.LiveColliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger));

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Query(layerMask).ToArray())
                if (IntersectFlat(c.bounds, ray, out float d) && d <= maxDistance) hits.Add(Hit(c, ray, d));
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit[] hits = RaycastAll(new Ray(origin, direction), maxDistance, layerMask);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Raycast(origin, direction, out RaycastHit _, maxDistance, layerMask);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
            => Query(layerMask).Where(c => c.OverlapsCircle(position, radius)).ToArray();

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
            => Query(layerMask).Any(c => c.OverlapsCircle(position, radius));

        /// <summary>Sweeps the box along the direction in a few steps and reports the colliders it meets.</summary>
        public static int BoxCastNonAlloc(Vector3 center, Vector3 halfExtents, Vector3 direction, RaycastHit[] results, Quaternion orientation,
            float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var ray = new Ray(center, direction);
            int n = 0;
            foreach (Collider c in Query(layerMask, queryTriggerInteraction != QueryTriggerInteraction.Ignore).ToArray())
            {
                if (n == results.Length) break;
                Bounds b = c.bounds;
                b.extents += new Vector3(Math.Abs(halfExtents.x), Math.Abs(halfExtents.y), 0);
                if (IntersectFlat(b, ray, out float d) && d <= maxDistance) results[n++] = Hit(c, ray, d);
            }
            return n;
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) Engine.Ignored.Add((collider1, collider2));
            else { Engine.Ignored.Remove((collider1, collider2)); Engine.Ignored.Remove((collider2, collider1)); }
        }
    }
}
