// Stand-in for the Unity engine: colliders, rays and physics queries; there is no physics world, so nothing is ever hit.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Collider2D : Behaviour { }

    public class PolygonCollider2D : Collider2D { }

    [Serializable]
    public struct Ray
    {
        Vector3 _direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; _direction = direction.normalized; }

        public Vector3 origin { get; set; }
        public Vector3 direction { get { return _direction; } set { _direction = value.normalized; } }
        public Vector3 GetPoint(float distance) { return origin + _direction * distance; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Vector2 textureCoord { get; set; }
        public int triangleIndex { get; set; }
        public float distance { get; set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static bool Raycast(Vector3 origin, Vector3 direction) { return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) { return false; }
        public static bool Raycast(Ray ray) { return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { hitInfo = new RaycastHit(); return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = new RaycastHit(); return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = new RaycastHit(); return false; }
    }

    public static class Physics2D
    {
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) { return new Collider2D[0]; }
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) { return new Collider2D[0]; }
    }
}
