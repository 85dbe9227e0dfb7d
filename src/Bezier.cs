using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Curve helpers for paths drawn in the world.
/// </summary>
public static class Bezier
{
    const int segmentsPerCorner = 8;

    /// <summary>
    /// Rounds every inner corner of a polyline with a quadratic Bezier whose control point is the
    /// corner and whose ends lie smoothness (0 to 0.5) of the way along the two adjoining segments.
    /// The first and last points are kept; fewer than three points come back unchanged.
    /// </summary>
    public static Vector3[] SmoothLine(Vector3[] points, float smoothness)
    {
        if (points == null || points.Length < 3)
            return points;

        float s = Mathf.Clamp(smoothness, 0f, 0.5f);
        List<Vector3> result = new List<Vector3>();
        result.Add(points[0]);
        for (int i = 1; i < points.Length - 1; i++)
        {
            Vector3 a = Vector3.Lerp(points[i], points[i - 1], s);
            Vector3 c = points[i];
            Vector3 b = Vector3.Lerp(points[i], points[i + 1], s);
            for (int k = 0; k <= segmentsPerCorner; k++)
            {
                float t = k / (float)segmentsPerCorner;
                float u = 1f - t;
                result.Add(u * u * a + 2f * u * t * c + t * t * b);
            }
        }
        result.Add(points[points.Length - 1]);
        return result.ToArray();
    }
}
