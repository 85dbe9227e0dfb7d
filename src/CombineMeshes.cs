using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Merges meshes into one.
/// </summary>
public static class CombineMeshes
{
    /// <summary>
    /// One mesh holding every MeshFilter mesh under root (root included), with the vertices moved
    /// into root's local space. UVs are kept where a part has them for every vertex.
    /// </summary>
    public static Mesh CombineThese(GameObject root)
    {
        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<int> triangles = new List<int>();

        MeshFilter[] filters = root.GetComponentsInChildren<MeshFilter>(true);
        for (int f = 0; f < filters.Length; f++)
        {
            Mesh part = filters[f].sharedMesh;
            if (part == null)
                continue;

            int offset = vertices.Count;
            Transform t = filters[f].transform;
            Vector3[] v = part.vertices;
            for (int i = 0; i < v.Length; i++)
                vertices.Add(root.transform.InverseTransformPoint(t.TransformPoint(v[i])));

            Vector2[] uv = part.uv;
            for (int i = 0; i < v.Length; i++)
                uvs.Add(uv != null && i < uv.Length ? uv[i] : Vector2.zero);

            int[] tris = part.triangles;
            for (int i = 0; i < tris.Length; i++)
                triangles.Add(tris[i] + offset);
        }

        Mesh combined = new Mesh();
        combined.name = root.name + "_combined";
        combined.vertices = vertices.ToArray();
        combined.uv = uvs.ToArray();
        combined.triangles = triangles.ToArray();
        combined.RecalculateBounds();
        combined.RecalculateNormals();
        return combined;
    }
}
