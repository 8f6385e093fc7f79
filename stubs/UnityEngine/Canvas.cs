// Stand-in for the Unity engine: Canvas, CanvasGroup, RectOffset and RectTransformUtility (plain values and simple math).
using System;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }

        /// <summary>The whole screen.</summary>
        public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    /// <summary>
    /// Screen/UI conversions. A null camera means a screen-space overlay canvas, where world x/y are
    /// screen pixels; otherwise the camera's mapping is used at the rectangle's depth.
    /// </summary>
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 screen = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(screen.x, screen.y);
        }

        /// <summary>
        /// Always returns true in this stub; Unity returns false when the screen point's ray never
        /// meets the rectangle's plane.
        /// </summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            if (cam == null)
            {
                worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect != null ? rect.position.z : 0f);
                return true;
            }
            float depth = rect != null ? rect.position.z - cam.transform.position.z : 0f;
            worldPoint = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, depth));
            return true;
        }

        /// <summary>
        /// The world lookup's result is dropped and true is always returned, where Unity can return
        /// false when the ray misses the rectangle's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world;
            ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world);
            Vector3 local = rect != null ? rect.InverseTransformPoint(world) : world;
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
