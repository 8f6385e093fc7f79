// Stand-in for the Unity engine: Sprite, a texture and a rectangle on it; nothing is drawn.
namespace UnityEngine
{
    public class Sprite : Object
    {
        /// <summary>Blank placeholder: a 4x4 white texture.</summary>
        internal Sprite() : this(new Texture2D(), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f), 100f) { }

        Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            this.texture = texture;
            this.rect = rect;
            this.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            this.pixelsPerUnit = pixelsPerUnit;
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>Pivot in pixels from the rect's bottom-left, as Unity reports it.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite(texture, rect, pivot, 100f);
        }
    }
}
