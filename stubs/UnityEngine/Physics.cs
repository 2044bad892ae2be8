// Stand-in for the Unity engine: Physics queries over the scene's colliders (spheres and axis-aligned boxes), Ray, RaycastHit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial struct Ray
    {
        Vector3 _direction;
        public Vector3 origin { get; }
        public Vector3 direction { get => _direction; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; _direction = direction.normalized; }
    }

    public partial struct RaycastHit
    {
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider == null ? null : collider.transform;
    }

    public abstract partial class Collider : Component
    {
        public bool enabled = true;
        internal abstract bool Cast(Ray ray, float inflate, out float distance);
        public abstract Vector3 ClosestPoint(Vector3 position);
    }

    public partial class SphereCollider : Collider
    {
        public float radius = 0.5f;
        public Vector3 center = Vector3.zero;
        Vector3 WorldCenter => transform.TransformPoint(center);
        float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
        public override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 c = WorldCenter, d = p - c;
            float r = WorldRadius;
            return d.sqrMagnitude <= r * r ? p : c + d.normalized * r;
        }
        internal override bool Cast(Ray ray, float inflate, out float distance)
        {
            Vector3 c = WorldCenter, oc = ray.origin - c;
            float r = WorldRadius + inflate, b = Vector3.Dot(oc, ray.direction), cc = oc.sqrMagnitude - r * r;
            distance = 0;
            if (cc <= 0) return false;
            float disc = b * b - cc;
            if (disc < 0 || b > 0) return false;
            distance = -b - MathF.Sqrt(disc);
            return true;
        }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        public Vector3 center = Vector3.zero;
        void Box(float inflate, out Vector3 min, out Vector3 max)
        {
            // The box is always axis-aligned: the transform's rotation is ignored for both the box
            // and the center offset, unlike Unity, where a BoxCollider turns with its transform.
            Vector3 s = transform.lossyScale, c = transform.position + Vector3.Scale(center, s);
            Vector3 h = new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)) / 2 + Vector3.one * inflate;
            min = c - h; max = c + h;
        }
        public override Vector3 ClosestPoint(Vector3 p)
        {
            Box(0, out Vector3 min, out Vector3 max);
            return new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
        }
        internal override bool Cast(Ray ray, float inflate, out float distance)
        {
            Box(inflate, out Vector3 min, out Vector3 max);
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            distance = 0;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i];
                if (MathF.Abs(d) < 1e-9f) { if (o < min[i] || o > max[i]) return false; continue; }
                float t1 = (min[i] - o) / d, t2 = (max[i] - o) / d;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; }
                tmax = Math.Min(tmax, t2);
            }
            if (tmin > tmax || tmin <= 0) return false;
            distance = tmin;
            return true;
        }
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        /// <summary>
        /// Colliders on placeholder objects are left out of every query here; Unity has no such
        /// flag, so any enabled collider on an active object whose layer is in the mask counts
        /// there.
        /// </summary>
        static IEnumerable<Collider> Candidates(int layerMask) => Scene.colliders.Where(c =>
            !c.destroyed && c.enabled && !c.gameObject.placeholder && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0);

        internal static bool Nearest(Ray ray, float maxDistance, int layerMask, out RaycastHit hit)
        {
            hit = default;
            bool found = false;
            foreach (Collider c in Candidates(layerMask))
            {
                if (c.Cast(ray, 0, out float d) && d <= maxDistance && (!found || d < hit.distance))
                {
                    hit = new RaycastHit { distance = d, collider = c };
                    found = true;
                }
            }
            return found;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Nearest(new Ray(origin, direction), maxDistance, layerMask, out _);

        // The sphere swept along the ray: colliders it starts in give distance 0; boxes are widened by the radius.
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            Ray ray = new Ray(origin, direction);
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Candidates(layerMask))
            {
                Vector3 closest = c.ClosestPoint(origin);
                if ((closest - origin).sqrMagnitude <= radius * radius)
                    hits.Add(new RaycastHit { distance = 0, collider = c });
                else if (c.Cast(ray, radius, out float d) && d <= maxDistance)
                    hits.Add(new RaycastHit { distance = d, collider = c });
            }
            return hits.ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) =>
            Candidates(layerMask).Where(c => (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers)
        {
            int n = 0;
            foreach (Collider c in OverlapSphere(position, radius, layerMask)) { if (n >= results.Length) break; results[n++] = c; }
            return n;
        }
    }
}
