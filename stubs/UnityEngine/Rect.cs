// Stand-in for the Unity engine: the Rect struct (plain math).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

        public Vector2 position { get { return new Vector2(x, y); } set { x = value.x; y = value.y; } }
        /// <summary>
        /// Read-only in this stub, unlike Unity, where assigning size sets width and height.
        /// </summary>
        public Vector2 size { get { return new Vector2(width, height); } }

        public bool Contains(Vector2 point)
        {
            return point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
        }
        public bool Contains(Vector3 point) { return Contains(new Vector2(point.x, point.y)); }

        public bool Equals(Rect o) { return x.Equals(o.x) && y.Equals(o.y) && width.Equals(o.width) && height.Equals(o.height); }
        public override bool Equals(object other) { return other is Rect && Equals((Rect)other); }
        public override int GetHashCode() { return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1); }
        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
        }
    }
}
