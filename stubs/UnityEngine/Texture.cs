// Stand-in for the Unity engine: textures; Texture2D and RenderTexture keep real pixel arrays, nothing is drawn.
using System;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, BGRA32 = 14 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }

    public class Texture : Object
    {
        protected int _width;
        protected int _height;

        protected Texture() { }

        public virtual int width { get { return _width; } }
        public virtual int height { get { return _height; } }

        /// <summary>Shared pixel store (row by row from the bottom-left, as Unity's GetPixels).</summary>
        internal Color[] _pixels = new Color[0];

        /// <summary>Coordinates outside the texture wrap around (Unity's default Repeat mode); -1 when it is empty.</summary>
        internal int Index(int x, int y)
        {
            if (_width <= 0 || _height <= 0) return -1;
            x = ((x % _width) + _width) % _width;
            y = ((y % _height) + _height) % _height;
            return y * _width + x;
        }

        internal void Resize(int w, int h, Color fill)
        {
            _width = Math.Max(0, w);
            _height = Math.Max(0, h);
            _pixels = new Color[_width * _height];
            for (int i = 0; i < _pixels.Length; i++) _pixels[i] = fill;
        }
    }

    public class Texture2D : Texture
    {
        /// <summary>Blank placeholder (4x4 white), as Resources.Load hands out for art it has no file for.</summary>
        internal Texture2D() { Resize(4, 4, Color.white); }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height, new Color(0f, 0f, 0f, 0f));
        }

        public Color GetPixel(int x, int y)
        {
            int i = Index(x, y);
            return i < 0 ? Color.clear : _pixels[i];
        }

        /// <summary>A copy of every pixel, rows from the bottom.</summary>
        public Color[] GetPixels() { return (Color[])_pixels.Clone(); }

        /// <summary>A copy of the block; coordinates outside the texture read the nearest edge pixel.</summary>
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] block = new Color[Math.Max(0, blockWidth) * Math.Max(0, blockHeight)];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                {
                    int index = ClampedIndex(x + i, y + j);
                    block[j * blockWidth + i] = index < 0 ? Color.clear : _pixels[index];
                }
            return block;
        }

        public void SetPixel(int x, int y, Color color)
        {
            int i = Index(x, y);
            if (i >= 0) _pixels[i] = color;
        }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, _width, _height, colors); }

        /// <summary>Writes the block; pixels falling outside the texture are dropped.</summary>
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                {
                    int px = x + i, py = y + j;
                    if (px < 0 || py < 0 || px >= _width || py >= _height) continue;
                    _pixels[py * _width + px] = colors[j * blockWidth + i];
                }
        }

        /// <summary>Uploads to the GPU in Unity; nothing to do here.</summary>
        public void Apply() { }

        /// <summary>Copies the rectangle from RenderTexture.active (if any) to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture active = RenderTexture.active;
            if (active == null) return;
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    int fx = sx + i, fy = sy + j, tx = destX + i, ty = destY + j;
                    if (fx < 0 || fy < 0 || fx >= active.width || fy >= active.height) continue;
                    if (tx < 0 || ty < 0 || tx >= _width || ty >= _height) continue;
                    _pixels[ty * _width + tx] = active._pixels[fy * active.width + fx];
                }
        }

        int ClampedIndex(int x, int y)
        {
            if (_width <= 0 || _height <= 0) return -1;
            return Mathf.Clamp(y, 0, _height - 1) * _width + Mathf.Clamp(x, 0, _width - 1);
        }
    }

    /// <summary>A render target: holds pixels that GL.Clear, Graphics.Blit and Texture2D.ReadPixels work on.</summary>
    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        static RenderTexture() { EngineLoop.AfterReset += () => active = null; }

        internal RenderTexture() : this(4, 4, 0) { }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            Resize(width, height, new Color(0f, 0f, 0f, 0f));
        }

        public void Release() { }
    }

    public class Cubemap : Texture
    {
        internal Cubemap() { Resize(4, 4, Color.white); }
    }
}
