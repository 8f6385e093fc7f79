// Stand-in for the Unity engine: colliders, rays and physics queries; there is no physics world, so nothing is ever hit.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MeshCollider : Collider
    {
    }

    public class Collider2D : Behaviour { }

    public class PolygonCollider2D : Collider2D { }

    /// <summary>Nothing is ever hit, so a ray carries no origin or direction.</summary>
    public struct Ray { }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector2 textureCoord { get; set; }
        public int triangleIndex { get; set; }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction) { return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { hitInfo = new RaycastHit(); return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = new RaycastHit(); return false; }
    }

    public static class Physics2D
    {
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) { return new Collider2D[0]; }
    }
}
