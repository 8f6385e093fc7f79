// Stand-in for the Unity engine: Graphics, GL, Gizmos and GUILayout; nothing is drawn, render targets hold plain pixels.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }

        /// <summary>Copies the source's pixels (nearest sample, material ignored) into dest and makes dest active.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            RenderTexture.active = dest;
            if (dest == null || source == null || source.width <= 0 || source.height <= 0) return;
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                {
                    int sx = x * source.width / dest.width, sy = y * source.height / dest.height;
                    dest._pixels[y * dest.width + x] = source._pixels[sy * source.width + sx];
                }
        }
    }

    public static class GL
    {
        /// <summary>Fills the active render target with the colour when clearColor is set.</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            RenderTexture rt = RenderTexture.active;
            if (!clearColor || rt == null) return;
            for (int i = 0; i < rt._pixels.Length; i++) rt._pixels[i] = backgroundColor;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) { }
    }

    public sealed class GUILayoutOption { }
}
