using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Catmull-Rom curve through a list of knots. The first and the last knot only steer the ends:
/// the curve runs from knot 1 to the knot before the last, and the segment from knot i to i+1
/// exists once knot i+2 is added. Lengths come from each knot's 11 sub-knots.
/// </summary>
public class CatmullRomSpline
{
    /// <summary>
    /// Sample of the segment starting at a knot: its distance from the curve start and its position.
    /// </summary>
    [System.Serializable]
    public struct SubKnot
    {
        public float distanceFromStart;
        public Vector3 position;
    }

    public List<Knot> knots = new List<Knot>();

    /// <summary>
    /// Adds a knot at the end of the curve.
    /// </summary>
    public void AddKnot(Vector3 p)
    {
        knots.Add(new Knot(p));
    }

    /// <summary>
    /// Computes the sub-knots of the segments not yet computed and returns the curve length.
    /// </summary>
    public float Length()
    {
        int last = knots.Count - 3;

        if (last < 1)
        {
            return 0;
        }

        for (int i = 1; i <= last; i++)
        {
            if (knots[i].distanceFromStart < 0)
            {
                ComputeSegment(i);
            }
        }

        return knots[last].subKnots[10].distanceFromStart;
    }

    /// <summary>
    /// Returns the position at distance d along the curve.
    /// </summary>
    public Vector3 GetPosition(float d)
    {
        float t;
        int i = Locate(d, out t);

        return Point(i, t);
    }

    /// <summary>
    /// Returns the normalized direction of the curve at distance d.
    /// </summary>
    public Vector3 GetTangent(float d)
    {
        float t;
        int i = Locate(d, out t);
        Vector3 p0 = knots[i - 1].position, p1 = knots[i].position, p2 = knots[i + 1].position, p3 = knots[i + 2].position;

        return ((p2 - p0) + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (2f * t) +
            (3f * p1 - p0 - 3f * p2 + p3) * (3f * t * t)).normalized;
    }

    void ComputeSegment(int i)
    {
        Knot k = knots[i];
        k.distanceFromStart = i == 1 ? 0 : knots[i - 1].subKnots[10].distanceFromStart;
        float d = k.distanceFromStart;

        for (int j = 0; j <= 10; j++)
        {
            Vector3 p = Point(i, j * 0.1f);

            if (j > 0)
            {
                d += Vector3.Distance(k.subKnots[j - 1].position, p);
            }

            k.subKnots[j].distanceFromStart = d;
            k.subKnots[j].position = p;
        }
    }

    Vector3 Point(int i, float t)
    {
        Vector3 p0 = knots[i - 1].position, p1 = knots[i].position, p2 = knots[i + 1].position, p3 = knots[i + 2].position;

        return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (t * t) +
            (3f * p1 - p0 - 3f * p2 + p3) * (t * t * t));
    }

    // Segment index and its parameter t for distance d, from the sub-knot lengths.
    int Locate(float d, out float t)
    {
        int i = 1;

        while (i < knots.Count - 3 && d > knots[i].subKnots[10].distanceFromStart)
        {
            i++;
        }

        SubKnot[] sk = knots[i].subKnots;
        int j = 0;

        while (j < 9 && d > sk[j + 1].distanceFromStart)
        {
            j++;
        }

        float f = (d - sk[j].distanceFromStart) / (sk[j + 1].distanceFromStart - sk[j].distanceFromStart);
        t = (j + f) * 0.1f;

        return i;
    }
}
