// Stand-in for the Unity engine: Mesh (plain vertex/index arrays), MeshFilter and Bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
    }

    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        Vector3[] _normals = new Vector3[0];
        Vector2[] _uv = new Vector2[0];
        Color[] _colors = new Color[0];
        List<int[]> _submeshes = new List<int[]> { new int[0] };

        public Mesh() { }

        /// <summary>Getters return copies, as Unity does; setters copy in.</summary>
        public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = Copy(value); } }
        public Vector2[] uv { get { return (Vector2[])_uv.Clone(); } set { _uv = Copy(value); } }
        public Color[] colors { get { return (Color[])_colors.Clone(); } set { _colors = Copy(value); } }
        public int vertexCount { get { return _vertices.Length; } }
        public Bounds bounds { get; set; }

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

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 lo = _vertices[0], hi = _vertices[0];
            foreach (Vector3 v in _vertices)
            {
                lo = new Vector3(Mathf.Min(lo.x, v.x), Mathf.Min(lo.y, v.y), Mathf.Min(lo.z, v.z));
                hi = new Vector3(Mathf.Max(hi.x, v.x), Mathf.Max(hi.y, v.y), Mathf.Max(hi.z, v.z));
            }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        /// <summary>Nothing is lit here; normals keep their count and values.</summary>
        public void RecalculateNormals()
        {
            if (_normals.Length != _vertices.Length) _normals = new Vector3[_vertices.Length];
        }

        static T[] Copy<T>(T[] source) { return source == null ? new T[0] : (T[])source.Clone(); }
    }

    public class MeshFilter : Component
    {
        Mesh _mesh;

        /// <summary>The filter's own mesh; an empty one is made on first use when none was set.</summary>
        public Mesh mesh { get { if (_mesh == null) _mesh = new Mesh(); return _mesh; } set { _mesh = value; } }
    }
}
