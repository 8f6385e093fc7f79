// Stand-in for the Unity engine: Camera with plain values and a simple orthographic screen/world mapping; nothing is rendered.
namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    /// <summary>
    /// Screen and world are mapped as an orthographic camera looking down +z without rotation:
    /// the view is 2*orthographicSize high and aspect times that wide, centred on the camera's
    /// position; screen z is the distance in front of the camera. The mapping is used for
    /// perspective cameras too, so every conversion has an exact inverse.
    /// </summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }

        float? _aspect;
        public float aspect { get { return _aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); } set { _aspect = value; } }

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        /// <summary>Nothing is drawn.</summary>
        public void Render() { }

        /// <summary>Copies every setting (not the transform's position), as Unity does.</summary>
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            orthographic = other.orthographic;
            orthographicSize = other.orthographicSize;
            depth = other.depth;
            cullingMask = other.cullingMask;
            clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor;
            targetTexture = other.targetTexture;
            _aspect = other._aspect;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = position - transform.position;
            float halfHeight = orthographicSize, halfWidth = orthographicSize * aspect;
            return new Vector3(local.x / (2f * halfWidth) + 0.5f, local.y / (2f * halfHeight) + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = orthographicSize, halfWidth = orthographicSize * aspect;
            return transform.position + new Vector3((position.x - 0.5f) * 2f * halfWidth, (position.y - 0.5f) * 2f * halfHeight, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
        }

        /// <summary>From the point on the near plane, straight ahead (+z), as the mapping above has it.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)), Vector3.forward);
        }
    }
}
