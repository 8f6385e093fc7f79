using System.Collections.Generic;
using UnityEngine;

public static class MeshExtensions
{
    /// <summary>
    /// Returns the points of the mesh surface (in the mesh's local space) whose texture
    /// coordinate is uv, one per triangle that covers uv in UV space, in triangle order. A mesh
    /// without UVs, or a uv no triangle covers, gives an empty array.
    /// </summary>
    public static Vector3[] GetMappedPoints(this Mesh mesh, Vector2 uv)
    {
        List<Vector3> points = new List<Vector3>();
        Vector3[] vertices = mesh.vertices;
        Vector2[] uvs = mesh.uv;
        int[] triangles = mesh.triangles;

        if (uvs == null || uvs.Length != vertices.Length)
        {
            return points.ToArray();
        }

        for (int i = 0; i + 2 < triangles.Length; i += 3)
        {
            int a = triangles[i];
            int b = triangles[i + 1];
            int c = triangles[i + 2];
            Vector2 uvA = uvs[a];
            Vector2 uvB = uvs[b];
            Vector2 uvC = uvs[c];

            // Barycentric weights of uv in the triangle's UV corners; a degenerate UV triangle
            // covers nothing.
            float denominator = (uvB.y - uvC.y) * (uvA.x - uvC.x) + (uvC.x - uvB.x) * (uvA.y - uvC.y);
            if (Mathf.Abs(denominator) < 1e-12f)
            {
                continue;
            }

            float weightA = ((uvB.y - uvC.y) * (uv.x - uvC.x) + (uvC.x - uvB.x) * (uv.y - uvC.y)) / denominator;
            float weightB = ((uvC.y - uvA.y) * (uv.x - uvC.x) + (uvA.x - uvC.x) * (uv.y - uvC.y)) / denominator;
            float weightC = 1f - weightA - weightB;

            // A small tolerance keeps points on a shared edge.
            const float tolerance = -1e-5f;
            if (weightA >= tolerance && weightB >= tolerance && weightC >= tolerance)
            {
                points.Add(vertices[a] * weightA + vertices[b] * weightB + vertices[c] * weightC);
            }
        }

        return points.ToArray();
    }
}
