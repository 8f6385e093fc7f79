// Stand-in for the Unity engine: colliders, rays and physics queries, cast against the enabled colliders of the active objects.
namespace UnityEngine
{
    /// <summary>Any collider but a mesh one is a box of its transform's scale around its position.</summary>
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    /// <summary>The triangles of the MeshFilter's mesh on the same object.</summary>
    public class MeshCollider : Collider
    {
    }

    public class Collider2D : Behaviour { }

    public class PolygonCollider2D : Collider2D { }

    public struct Ray
    {
        internal Vector3 origin, direction;

        internal Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector2 textureCoord { get; set; }
        public int triangleIndex { get; set; }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction)
        {
            RaycastHit hit;
            return Raycast(new Ray(origin, direction), out hit);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance)
        {
            RaycastHit hit;
            return Raycast(new Ray(origin, direction), out hit, maxDistance, -1);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return Raycast(ray, out hitInfo, float.PositiveInfinity, -1);
        }

        /// <summary>
        /// The nearest hit within maxDistance on a collider whose object's layer is in layerMask. A ray
        /// that starts inside a box does not hit it, and a mesh is hit only on the faces turned to the
        /// ray (clockwise as the ray sees them), as Unity's queries do by default.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float nearest = maxDistance;
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0)
                    continue;
                RaycastHit hit = new RaycastHit { collider = collider };
                float distance = collider is MeshCollider ? HitMesh(ray, ref hit) : HitBox(ray, collider.transform);
                if (distance >= 0f && distance <= nearest)
                {
                    nearest = distance;
                    hit.point = ray.origin + ray.direction * distance;
                    hitInfo = hit;
                }
            }
            return hitInfo.collider != null;
        }

        /// <summary>Distance to where the ray enters the unit cube of the transform's space, or -1.</summary>
        static float HitBox(Ray ray, Transform box)
        {
            Vector3 origin = box.InverseTransformPoint(ray.origin);
            Vector3 direction = box.InverseTransformPoint(ray.origin + ray.direction) - origin;
            float[] origins = { origin.x, origin.y, origin.z }, directions = { direction.x, direction.y, direction.z };
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origins[axis], d = directions[axis];
                if (d == 0f)
                {
                    if (o < -0.5f || o > 0.5f) return -1f;
                    continue;
                }
                float t0 = (-0.5f - o) / d, t1 = (0.5f - o) / d;
                enter = Mathf.Max(enter, Mathf.Min(t0, t1));
                exit = Mathf.Min(exit, Mathf.Max(t0, t1));
            }
            return enter >= 0f && enter <= exit ? enter : -1f;
        }

        /// <summary>Distance to the nearest front face of the mesh in world space, or -1; fills the triangle and UV of the hit.</summary>
        static float HitMesh(Ray ray, ref RaycastHit hit)
        {
            MeshFilter filter = hit.collider.GetComponent<MeshFilter>();
            if (filter == null) return -1f;
            Vector3[] vertices = filter.mesh.vertices;
            Vector2[] uv = filter.mesh.uv;
            int[] triangles = filter.mesh.triangles;
            float nearest = -1f;
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = filter.transform.TransformPoint(vertices[triangles[i]]);
                Vector3 ab = filter.transform.TransformPoint(vertices[triangles[i + 1]]) - a;
                Vector3 ac = filter.transform.TransformPoint(vertices[triangles[i + 2]]) - a;
                Vector3 p = Vector3.Cross(ray.direction, ac);
                float det = Vector3.Dot(ab, p);
                if (det <= 1e-12f) continue;
                Vector3 s = ray.origin - a;
                float u = Vector3.Dot(s, p) / det;
                Vector3 q = Vector3.Cross(s, ab);
                float v = Vector3.Dot(ray.direction, q) / det;
                float t = Vector3.Dot(ac, q) / det;
                if (u < 0f || v < 0f || u + v > 1f || t < 0f || (nearest >= 0f && t >= nearest)) continue;
                nearest = t;
                hit.triangleIndex = i / 3;
                if (uv.Length == vertices.Length)
                    hit.textureCoord = uv[triangles[i]] * (1f - u - v) + uv[triangles[i + 1]] * u + uv[triangles[i + 2]] * v;
            }
            return nearest;
        }
    }

    public static class Physics2D
    {
        /// <summary>The enabled 2-D colliders on active objects whose position lies within radius of the point.</summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
        {
            return System.Array.FindAll(Object.FindObjectsOfType<Collider2D>(), c => c.enabled && Vector2.Distance(c.transform.position, point) <= radius);
        }
    }
}
