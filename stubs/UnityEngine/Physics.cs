// Stand-in of the Unity engine: ray casts, colliders and meshes, written from the callers in src/.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;

        public static bool Raycast(Ray ray, out RaycastHit hit) => Raycast(ray.origin, ray.direction, out hit, Mathf.Infinity, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) => Raycast(ray.origin, ray.direction, out hit, maxDistance, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default;
            var d = direction.normalized;
            var found = false;
            foreach (var go in Player.Objects)
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (var c in go.GetComponents<Collider>())
                {
                    if (!c.enabled || !c.Cast(origin, d, out var t, out var n) || t > maxDistance || (found && t >= hit.distance)) continue;
                    hit = new RaycastHit { point = origin + d * t, normal = n, distance = t, collider = c };
                    found = true;
                }
            }
            return found;
        }

        // Möller–Trumbore, both faces; t is along d.
        internal static bool Triangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float t)
        {
            t = 0;
            Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(d, e2);
            var det = Vector3.Dot(e1, p);
            if (Mathf.Abs(det) < 1e-12f) return false;
            var s = o - a;
            var u = Vector3.Dot(s, p) / det;
            if (u < 0 || u > 1) return false;
            var q = Vector3.Cross(s, e1);
            var v = Vector3.Dot(d, q) / det;
            if (v < 0 || u + v > 1) return false;
            t = Vector3.Dot(e2, q) / det;
            return t >= 0;
        }

        // Slab test of a box in local space; the local direction keeps the scale, so t stays the world distance.
        internal static bool Box(Transform tr, Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float t, out Vector3 n)
        {
            var lo = tr.InverseTransformPoint(o);
            var ld = tr.InverseTransformPoint(o + d) - lo;
            float[] O = { lo.x, lo.y, lo.z }, D = { ld.x, ld.y, ld.z }, A = { min.x, min.y, min.z }, B = { max.x, max.y, max.z };
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = 0;
            float sign = 0;
            t = 0;
            n = Vector3.zero;
            for (var i = 0; i < 3; i++)
            {
                if (Mathf.Abs(D[i]) < 1e-12f)
                {
                    if (O[i] < A[i] || O[i] > B[i]) return false;
                    continue;
                }
                float t1 = (A[i] - O[i]) / D[i], t2 = (B[i] - O[i]) / D[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; axis = i; sign = D[i] > 0 ? -1 : 1; }
                if (t2 < tmax) tmax = t2;
            }
            if (tmin < 0 || tmin > tmax) return false;
            t = tmin;
            n = tr.TransformDirection(new Vector3(axis == 0 ? sign : 0, axis == 1 ? sign : 0, axis == 2 ? sign : 0));
            return true;
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        internal abstract bool Cast(Vector3 o, Vector3 d, out float t, out Vector3 n);
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>
        /// Triangles are hit from either side, since the shared Triangle test accepts both faces;
        /// Unity skips mesh back faces unless Physics.queriesHitBackfaces is set.
        /// </summary>
        internal override bool Cast(Vector3 o, Vector3 d, out float t, out Vector3 n)
        {
            t = float.PositiveInfinity;
            n = Vector3.zero;
            var found = false;
            if (sharedMesh == null) return false;
            var v = sharedMesh.v;
            var w = new Vector3[v.Length];
            for (var i = 0; i < v.Length; i++) w[i] = transform.TransformPoint(v[i]);
            var tris = sharedMesh.t;
            for (var i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = w[tris[i]], b = w[tris[i + 1]], c = w[tris[i + 2]];
                if (!Physics.Triangle(o, d, a, b, c, out var ti) || ti >= t) continue;
                t = ti;
                found = true;
                n = Vector3.Cross(b - a, c - a).normalized;
                if (Vector3.Dot(n, d) > 0) n = n * -1f;
            }
            return found;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool Cast(Vector3 o, Vector3 d, out float t, out Vector3 n) =>
            Physics.Box(transform, o, d, center - size * 0.5f, center + size * 0.5f, out t, out n);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        /// <summary>
        /// The capsule is tested as its bounding box, with half-extent max(height / 2, radius)
        /// along the axis, so rays passing the corners beside the rounded ends hit here and miss in
        /// Unity. For example, radius 0.5, height 2 and direction 1 give the box from (-0.5, -1,
        /// -0.5) to (0.5, 1, 0.5) around center.
        /// </summary>
        internal override bool Cast(Vector3 o, Vector3 d, out float t, out Vector3 n)
        {
            var h = Mathf.Max(height / 2, radius);
            var e = new Vector3(direction == 0 ? h : radius, direction == 1 ? h : radius, direction == 2 ? h : radius);
            return Physics.Box(transform, o, d, center - e, center + e, out t, out n);
        }
    }

    public class TerrainCollider : Collider
    {
        /// <summary>
        /// Hits only the flat plane at the transform's height, inside the terrain size in x and z;
        /// the heightmap is ignored, unlike Unity, which hits the terrain surface.
        /// </summary>
        internal override bool Cast(Vector3 o, Vector3 d, out float t, out Vector3 n)
        {
            t = 0;
            n = Vector3.up;
            var terrain = GetComponent<Terrain>();
            if (terrain == null || terrain.terrainData == null || Mathf.Abs(d.y) < 1e-12f) return false;
            var p0 = transform.position;
            var size = terrain.terrainData.size;
            t = (p0.y - o.y) / d.y;
            var p = o + d * t;
            return t >= 0 && p.x >= p0.x && p.x <= p0.x + size.x && p.z >= p0.z && p.z <= p0.z + size.z;
        }
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents => size * 0.5f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
    }

    public class Mesh : Object
    {
        internal Vector3[] v = new Vector3[0];
        internal int[] t = new int[0];

        public Vector3[] vertices { get => (Vector3[])v.Clone(); set => v = (Vector3[])value.Clone(); }
        public int[] triangles { get => (int[])t.Clone(); set { t = (int[])value.Clone(); RecalculateBounds(); } }
        public Bounds bounds { get; set; }

        // No renderer shades anything here, so there are no normals to keep.
        public void RecalculateNormals() { }

        public void RecalculateBounds()
        {
            if (v.Length == 0) { bounds = default; return; }
            Vector3 a = v[0], b = v[0];
            foreach (var p in v)
            {
                a = new Vector3(Mathf.Min(a.x, p.x), Mathf.Min(a.y, p.y), Mathf.Min(a.z, p.z));
                b = new Vector3(Mathf.Max(b.x, p.x), Mathf.Max(b.y, p.y), Mathf.Max(b.z, p.z));
            }
            bounds = new Bounds((a + b) * 0.5f, b - a);
        }
    }
}
