// Stand-in for the Unity engine: Sprite, a texture and a rectangle on it; nothing is drawn.
namespace UnityEngine
{
    public class Sprite : Object
    {
        /// <summary>Blank placeholder: a 4x4 white texture.</summary>
        internal Sprite() : this(new Texture2D(), new Rect(0f, 0f, 4f, 4f)) { }

        Sprite(Texture2D texture, Rect rect)
        {
            this.texture = texture;
            this.rect = rect;
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite(texture, rect);
        }
    }
}
