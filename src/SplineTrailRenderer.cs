using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Ribbon mesh along a Catmull-Rom spline: one quad of 4 vertices every Main.RaceSplineSegmentWidth
/// along the curve (vertices 0, 1 across its start, 2, 3 across its end), Main.RaceSplineThickness wide.
/// </summary>
public class SplineTrailRenderer : MonoBehaviour
{
    public List<Vector3> vertices;
    public Mesh mesh;
    CatmullRomSpline spline;
    List<int> triangles;
    List<Vector2> uv;
    float drawnLength;

    /// <summary>
    /// Starts an empty spline and an empty mesh set on the MeshFilter.
    /// </summary>
    public void Init()
    {
        spline = new CatmullRomSpline();
        mesh = new Mesh();
        GetComponent<MeshFilter>().mesh = mesh;
        vertices = new List<Vector3>();
        triangles = new List<int>();
        uv = new List<Vector2>();
        drawnLength = 0;
    }

    /// <summary>
    /// Adds a knot and extends the ribbon with the quads that fit on the longer curve.
    /// </summary>
    public void AddPoint(Vector3 p)
    {
        spline.AddKnot(p);
        float len = spline.Length();
        float w = Main.RaceSplineSegmentWidth;

        while (drawnLength + w <= len)
        {
            int v = vertices.Count;
            AddEdge(drawnLength, 0);
            AddEdge(drawnLength + w, 1);
            triangles.AddRange(new int[] { v, v + 2, v + 1, v + 2, v + 3, v + 1 });
            drawnLength += w;
        }

        mesh.vertices = vertices.ToArray();
        mesh.uv = uv.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.RecalculateBounds();
    }

    // Two vertices across the curve at distance d, perpendicular to it in the horizontal plane
    void AddEdge(float d, float u)
    {
        Vector3 c = spline.GetPosition(d);
        Vector3 t = spline.GetTangent(d);
        Vector3 r = new Vector3(t.z, 0, -t.x).normalized * (Main.RaceSplineThickness * 0.5f);
        vertices.Add(c - r);
        vertices.Add(c + r);
        uv.Add(new Vector2(u, 0));
        uv.Add(new Vector2(u, 1));
    }
}
