// Stand-in for Unity's physics queries (Collider shapes, Rigidbody state, Physics raycasts, LayerMask): rays test the colliders' world bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        static readonly string[] names = new string[32];
        static LayerMask() { names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI"; }
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int i) => new LayerMask { m_Mask = i };
        // host: names a user layer (8..31)
        public static void SetLayerName(int layer, string name) => names[layer] = name;
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] ?? "" : "";
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    /// <summary>
    /// Holds values only. Nothing steps this body, so velocity, useGravity and mass never move it.
    /// In Unity, the physics step moves a non-kinematic body.
    /// </summary>
    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1;
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>
        /// Tests the collider's world axis-aligned bounds, not its shape. A sphere, a capsule or a
        /// rotated box can therefore report hits at box corners where Unity's exact shape test
        /// would miss. The normal is the face axis of that box.
        /// </summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            var b = bounds;
            if (b.Contains(ray.origin) || !b.IntersectRay(ray, out float d) || d > maxDistance) return false;
            var p = ray.origin + ray.direction * d;
            var q = p - b.center; var e = b.extents;
            float ax = e.x > 0 ? Mathf.Abs(q.x) / e.x : 0, ay = e.y > 0 ? Mathf.Abs(q.y) / e.y : 0, az = e.z > 0 ? Mathf.Abs(q.z) / e.z : 0;
            var n = ax >= ay && ax >= az ? new Vector3(Mathf.Sign(q.x), 0, 0) : ay >= az ? new Vector3(0, Mathf.Sign(q.y), 0) : new Vector3(0, 0, Mathf.Sign(q.z));
            hitInfo = new RaycastHit { collider = this, point = p, normal = n, distance = d };
            return true;
        }

        internal static Bounds Box(Transform t, Vector3 center, Vector3 size)
        {
            var h = size * 0.5f;
            var b = new Bounds(t.TransformPoint(center - h), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z)));
            return b;
        }
        internal static float MaxScale(Transform t) { var s = t.lossyScale; return Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => Box(transform, center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * (2 * radius * MaxScale(transform)));
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2;
        public int direction { get; set; } = 1;
        public override Bounds bounds
        {
            get
            {
                var axis = direction == 0 ? Vector3.right : direction == 1 ? Vector3.up : Vector3.forward;
                var half = axis * Mathf.Max(height * 0.5f - radius, 0);
                var r = Vector3.one * (2 * radius * MaxScale(transform));
                var b = new Bounds(transform.TransformPoint(center - half), r);
                b.Encapsulate(new Bounds(transform.TransformPoint(center + half), r));
                return b;
            }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public override Bounds bounds
        {
            get
            {
                var r = GetComponent<Renderer>();
                if (r != null) return r.bounds;
                return sharedMesh != null ? Box(transform, sharedMesh.bounds.center, sharedMesh.bounds.size) : base.bounds;
            }
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = ~IgnoreRaycastLayer, AllLayers = ~0;
        public static bool queriesHitTriggers { get; set; } = true;

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var r = new List<RaycastHit>();
            foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0
                    && (!c.isTrigger || q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers)
                    && c.Raycast(ray, out var h, maxDistance)) r.Add(h);
            return r.ToArray();
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => RaycastAll(new Ray(origin, direction), maxDistance, layerMask, q);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            bool any = false;
            foreach (var h in RaycastAll(ray, maxDistance, layerMask, q))
                if (!any || h.distance < hitInfo.distance) { hitInfo = h; any = true; }
            return any;
        }
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray, out _, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Raycast(new Ray(origin, direction), out _, maxDistance, layerMask, q);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Linecast(start, end, out _, layerMask, q);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Raycast(new Ray(start, end - start), out hitInfo, (end - start).magnitude, layerMask, q);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var r = new List<Collider>();
            foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && (!c.isTrigger || q != QueryTriggerInteraction.Ignore)
                    && c.bounds.SqrDistance(position) <= radius * radius) r.Add(c);
            return r.ToArray();
        }
    }
}
