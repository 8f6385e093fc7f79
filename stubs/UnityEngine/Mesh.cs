// Stand-in for the Unity engine: Mesh (plain vertex/index arrays) and MeshFilter.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        Vector2[] _uv = new Vector2[0];
        Color[] _colors = new Color[0];
        List<int[]> _submeshes = new List<int[]> { new int[0] };

        public Mesh() { }

        /// <summary>Getters return copies, as Unity does; setters copy in.</summary>
        public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = Copy(value); } }
        public Vector2[] uv { get { return (Vector2[])_uv.Clone(); } set { _uv = Copy(value); } }
        public Color[] colors { get { return (Color[])_colors.Clone(); } set { _colors = Copy(value); } }
        public int vertexCount { get { return _vertices.Length; } }

        /// <summary>All sub-meshes' triangles in order; setting makes a single sub-mesh.</summary>
        public int[] triangles
        {
            get { List<int> all = new List<int>(); foreach (int[] s in _submeshes) all.AddRange(s); return all.ToArray(); }
            set { _submeshes = new List<int[]> { Copy(value) }; }
        }

        public int[] GetTriangles(int submesh)
        {
            if (submesh < 0 || submesh >= _submeshes.Count) throw new IndexOutOfRangeException("submesh " + submesh);
            return (int[])_submeshes[submesh].Clone();
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            while (_submeshes.Count <= submesh) _submeshes.Add(new int[0]);
            _submeshes[submesh] = Copy(triangles);
        }

        /// <summary>Nothing is drawn, culled or lit here, so bounds and normals are not kept.</summary>
        public void RecalculateBounds() { }
        public void RecalculateNormals() { }

        static T[] Copy<T>(T[] source) { return source == null ? new T[0] : (T[])source.Clone(); }
    }

    public class MeshFilter : Component
    {
        Mesh _mesh;

        /// <summary>The filter's own mesh; an empty one is made on first use when none was set.</summary>
        public Mesh mesh { get { if (_mesh == null) _mesh = new Mesh(); return _mesh; } set { _mesh = value; } }
    }
}
