// Stand-in for the Unity engine: Material (properties kept in dictionaries) and Shader (a name only).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        internal Shader() { }

        /// <summary>Returns a Shader carrying the asked name; every name exists here.</summary>
        public static Shader Find(string name)
        {
            // Unity returns null for a shader name it cannot find; here each call gives a new
            // Shader with that name.
            Shader shader = new Shader();
            shader.name = name;
            return shader;
        }
    }

    public class Material : Object
    {
        Dictionary<string, float> _floats = new Dictionary<string, float>();
        Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector2> _offsets = new Dictionary<string, Vector2>();
        Dictionary<string, Vector2> _scales = new Dictionary<string, Vector2>();

        internal Material() : this(Shader.Find("Standard")) { }

        public Material(Shader shader) { this.shader = shader; }

        /// <summary>A copy holding the same property values.</summary>
        public Material(Material source)
        {
            CopyFrom(source);
            name = source.name;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public void SetFloat(string name, float value) { _floats[name] = value; }
        public float GetFloat(string name) { float v; return _floats.TryGetValue(name, out v) ? v : 0f; }

        public void SetColor(string name, Color value) { _colors[name] = value; }
        public Color GetColor(string name) { Color c; return _colors.TryGetValue(name, out c) ? c : Color.white; }

        public void SetTexture(string name, Texture value) { _textures[name] = value; }
        public Texture GetTexture(string name) { Texture t; return _textures.TryGetValue(name, out t) ? t : null; }

        public void SetTextureOffset(string name, Vector2 value) { _offsets[name] = value; }
        public Vector2 GetTextureOffset(string name) { Vector2 v; return _offsets.TryGetValue(name, out v) ? v : Vector2.zero; }
        public void SetTextureScale(string name, Vector2 value) { _scales[name] = value; }
        public Vector2 GetTextureScale(string name) { Vector2 v; return _scales.TryGetValue(name, out v) ? v : new Vector2(1f, 1f); }

        void CopyFrom(Material source)
        {
            shader = source.shader;
            renderQueue = source.renderQueue;
            _floats = new Dictionary<string, float>(source._floats);
            _colors = new Dictionary<string, Color>(source._colors);
            _textures = new Dictionary<string, Texture>(source._textures);
            _offsets = new Dictionary<string, Vector2>(source._offsets);
            _scales = new Dictionary<string, Vector2>(source._scales);
        }
    }
}
