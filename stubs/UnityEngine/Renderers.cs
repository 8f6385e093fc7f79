// Stand-in for the Unity engine: Renderer, MeshRenderer, SpriteRenderer and Light; they hold values, nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] _materials = new Material[0];

        public bool enabled { get; set; } = true;

        /// <summary>The first material; a blank one is made when the renderer has none.</summary>
        public Material material
        {
            get { if (_materials.Length == 0) _materials = new[] { new Material(Shader.Find("Standard")) }; return _materials[0]; }
            set { if (_materials.Length == 0) _materials = new Material[1]; _materials[0] = value; }
        }

        /// <summary>A new array holding this renderer's materials (the same instances).</summary>
        public Material[] materials
        {
            get { return (Material[])_materials.Clone(); }
            set { _materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class Light : Behaviour { }
}
