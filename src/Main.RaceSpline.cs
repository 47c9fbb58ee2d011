/*
 * Builds a random closed race route across the terrain, fits it to the terrain size and derives
 * the middle points that cars use to find nearest and next route points. GetRaceSpline picks
 * random knots, drops any that turn too sharply, feeds them to a SplineTrailRenderer, then
 * centres, rescales and lifts the generated vertices before storing them in the static lists
 * RaceSplineVertices, RaceSplineColors and RaceSplineMiddlePoints. GetRaceSpline appends to those
 * lists, so InstantiateRaceSpline clears them before a rebuild. The lookup methods read
 * RaceSplineMiddlePoints and so need a built spline first.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// All the logic here in the partial classes of Main can be called both runtime and before coding in editor.
/// To do that in "Before coding" case you need to check "All editor scripts active" flag of
/// ProceduralGrass_Editor.
/// </summary>
public partial class Main : MonoBehaviour
{
    /// <summary>
    /// Generates target race spline object.
    /// </summary>
    GameObject GetRaceSpline()
    {
        GameObject t = new GameObject("RaceSpline");
        t.AddComponent<MeshFilter>(); 
        t.AddComponent<MeshRenderer>();
        RaceSplineTrailRenderer = t.AddComponent<SplineTrailRenderer>();
        List<Vector3> vs = new List<Vector3>();
        float BorderOffsetDistance = TerrainOffset * 2;
        float ActualTerrainSize = TerrainSize - BorderOffsetDistance;

        // Each iteration tries one random knot, and a rejected knot is not retried, so the route
        // can end up with fewer knots than RaceSplineKnotsBaseRowCount.
        for (int i2 = 0; i2 < RaceSplineKnotsBaseRowCount; i2++)
        {
            float x = Random.Range(BorderOffsetDistance, ActualTerrainSize);
            float z = Random.Range(BorderOffsetDistance, ActualTerrainSize);
            Vector3 NewPoint = new Vector3(x, 0, z);

            //Do not allow too sharp corners
            int PointTestOffset = 1;

            // The angle test needs two stored points: it compares the direction of the last
            // segment with the direction from the last point to the candidate.
            if (vs.Count > PointTestOffset)
            {
                Vector3 PrevDir = vs[vs.Count - PointTestOffset] - vs[vs.Count - PointTestOffset - 1];
                Vector3 PrevDirN = PrevDir.normalized;
                Vector3 PrevPointToNewPoint = NewPoint - vs[vs.Count - PointTestOffset];
                Quaternion rot = Quaternion.FromToRotation(PrevDirN, PrevPointToNewPoint.normalized);

                // Only the yaw of the turn is tested; DeltaAngle maps 350 degrees to -10, so a 10
                // degree turn either way is compared with RaceSplineMaxAngle.
                if (Mathf.Abs(Mathf.DeltaAngle(0f, rot.eulerAngles.y)) <= RaceSplineMaxAngle)
                {
                    vs.Add(NewPoint);
                }
            }
            else
            {
                vs.Add(NewPoint);
            }

            // The first knot is stored twice.
            if (vs.Count == 1)
            {
                vs.Add(vs[0]);
            }
        }

        // Appending the first knot twice closes the loop back to the start.
        vs.Add(vs[0]);
        vs.Add(vs[0]);

        RaceSplineTrailRenderer.Init();

        for (int p = 0; p < vs.Count; p++)
        {
            // Height is flattened to zero here; terrain height is applied only after fitting.
            RaceSplineTrailRenderer.AddPoint(new Vector3(vs[p].x, 0, vs[p].z));
        }

        //Fit into terrain dimensions
        int pCount = RaceSplineTrailRenderer.vertices.Count;
        // Axis-aligned bounding box of the generated vertices on the X-Z plane; the "Y" names hold
        // Z values.
        float minX = float.PositiveInfinity;
        float minY = float.PositiveInfinity;
        float maxX = float.NegativeInfinity;
        float maxY = float.NegativeInfinity;

        for (int p = 0; p < pCount; p++)
        {
            float x = RaceSplineTrailRenderer.vertices[p].x;
            float y = RaceSplineTrailRenderer.vertices[p].z;

            if (x < minX)
            {
                minX = x;
            }

            if (y < minY)
            {
                minY = y;
            }

            if (x > maxX)
            {
                maxX = x;
            }

            if (y > maxY)
            {
                maxY = y;
            }
        }

        float SizeX = maxX - minX;
        float SizeY = maxY - minY;
        // X and Z get separate scale factors, so the route is stretched to fill both axes.
        // Example: TerrainSize 1000 and TerrainOffset 50 give BorderOffsetDistance 100 and a fit
        // size of 800; a route 400 wide gets DifX 2.
        float TerrainSizeToFit = TerrainSize - BorderOffsetDistance * 2;
        float DifX = TerrainSizeToFit/ SizeX;
        float DifY = TerrainSizeToFit / SizeY;
        float avgX = minX + SizeX * 0.5f;
        float avgY = minY + SizeY * 0.5f;

        // Vertices are first centred on the origin and then scaled, so with the numbers above X
        // spans -400 to 400.
        for (int p = 0; p < pCount; p++)
        {
            RaceSplineTrailRenderer.vertices[p] -= new Vector3(avgX, 0, avgY);
            RaceSplineTrailRenderer.vertices[p] = new Vector3(RaceSplineTrailRenderer.vertices[p].x * DifX, 0, RaceSplineTrailRenderer.vertices[p].z * DifY);
        }

        for (int p = 0; p < pCount; p++)
        {
            // Each fitted vertex gets its height from the terrain plus RaceSplineHeightOffset; the
            // colours list grows in step, one entry per vertex.
            RaceSplineVertices.Add(GetVector3WithTerrainHeight(RaceSplineTrailRenderer.vertices[p], RaceSplineHeightOffset));

            RaceSplineColors.Add(new Color(255, 255, 255, 255));
        }

        // The renderer's vertices are replaced by the height-adjusted list, and bounds are
        // recalculated because the vertices moved.
        RaceSplineTrailRenderer.vertices = RaceSplineVertices;
        RaceSplineTrailRenderer.mesh.colors32 = RaceSplineColors.ToArray();
        RaceSplineTrailRenderer.mesh.MarkDynamic();
        RaceSplineTrailRenderer.mesh.vertices = RaceSplineTrailRenderer.vertices.ToArray();
        RaceSplineTrailRenderer.mesh.Optimize();
        RaceSplineTrailRenderer.mesh.RecalculateBounds();

        t.renderer.material = RaceSplineMaterial;

        // Middle points are derived from RaceSplineVertices, so this must follow the loop that
        // fills it.
        RaceSplineMiddlePoints = GetRaceSplineMiddlePointsList();

        return t;
    }

    /// <summary>
    /// Instantiates target race spline object
    /// </summary>
    void InstantiateRaceSpline()
    {
        // Clearing matters because GetRaceSpline appends to these static lists; without it a
        // rebuild would mix old and new vertices.
        if (RaceSplineTransform != null)
        {
            Destroy(RaceSplineTransform.gameObject);
            RaceSplineVertices.Clear();
            RaceSplineColors.Clear();
            RaceSplineMiddlePoints.Clear();
        }

        RaceSplineTransform = GetRaceSpline().transform;
    }

    /// <summary>
    /// Returns list of middle points in race spline pairs (0-1), (4-5), (8-9) etc. and the last pair.
    /// </summary>
    public static List<Vector3> GetRaceSplineMiddlePointsList()
    {
        List<Vector3> pts = new List<Vector3>();

        // Example with 12 vertices: i takes 0, 4 and 8, giving midpoints of (0,1), (4,5) and
        // (8,9), and the last pair (10,11) adds a fourth point.
        for (int i = 0; i < RaceSplineVertices.Count; i+=4)
        {
            Vector3 dp = new Vector3((RaceSplineVertices[i].x + RaceSplineVertices[i + 1].x)*0.5f, 
                (RaceSplineVertices[i].y + RaceSplineVertices[i + 1].y)*0.5f,
                (RaceSplineVertices[i].z + RaceSplineVertices[i + 1].z)*0.5f);

            pts.Add(dp);
        }

        int Count1 = RaceSplineVertices.Count - 2;
        int Count2 = RaceSplineVertices.Count - 1;
        Vector3 dp2 = new Vector3((RaceSplineVertices[Count1].x + RaceSplineVertices[Count2].x)*0.5f,
            (RaceSplineVertices[Count1].y + RaceSplineVertices[Count2].y)*0.5f,
            (RaceSplineVertices[Count1].z + RaceSplineVertices[Count2].z)*0.5f);

        pts.Add(dp2);

        return pts;
    }

    /// <summary>
    /// Returns list of race spline point indexes of 'RaceSplineMiddlePoints' sorted by
    /// Vector3 p distance starting from the closest one.
    /// </summary>
    public static List<int> GetRaceSplineMiddlePointsSortedByDistance(Vector3 p)
    {
        List<float> d_list = new List<float>();
        // Only every RaceSplinePointsApproximityStep-th middle point is measured, and the returned
        // values are indexes into RaceSplineMiddlePoints, not positions in this sampled list.
        for (int a = 0; a < RaceSplineMiddlePoints.Count; a += RaceSplinePointsApproximityStep)
        {
            float distance = Vector3.Distance(p, RaceSplineMiddlePoints[a]);
            d_list.Add(distance);
        }

        List<int> a_list = new List<int>();

        for (int a = 0; a < RaceSplineMiddlePoints.Count; a += RaceSplinePointsApproximityStep)
        {
            a_list.Add(a);
        }

        float tempD = -1;
        int tempPointNumber = -1;
        // Bubble sort that swaps distances and indexes together so they stay paired; equal
        // distances keep their order. Example with step 2: distances 5, 2, 9 for indexes 0, 2, 4
        // become 2, 5, 9 for 2, 0, 4.
        for (int a = 0; a < d_list.Count; a++)
        {
            for (int b = 0; b < d_list.Count - 1; b++)
            {
                if (d_list[b] > d_list[b + 1])
                {
                    tempD = d_list[b + 1];
                    tempPointNumber = a_list[b + 1];
                    d_list[b + 1] = d_list[b];
                    a_list[b + 1] = a_list[b];
                    d_list[b] = tempD;
                    a_list[b] = tempPointNumber;
                }
            }
        }

        return a_list;
    }

    /// <summary>
    /// Returns closest race spline point number based on Vector3 p, PointsCount - 'array' sorted index
    /// </summary>
    public static int GetNearestRaceSplinePoint(Vector3 p, int PointsCount)
    {
        // PointsCount is a rank in the sorted list: 0 gives the nearest sampled point, 1 the
        // second nearest.
        return GetRaceSplineMiddlePointsSortedByDistance(p)[PointsCount];
    }

    /// <summary>
    /// Returns next race spline middle point based on CarNumber
    /// </summary>
    public static int GetNextRaceSplinePoint(int CarNumber, int PointsCount)
    {
        // Wraps by subtracting MaxPoint once. Example: 20 middle points give MaxPoint 19;
        // CarNextCheckPoint 18 plus 3 is 21, which becomes 2.
        int CurPoint = Car[CarNumber].CarNextCheckPoint + PointsCount;
        int MaxPoint = RaceSplineMiddlePoints.Count - 1;

        if (CurPoint > MaxPoint)
        {
            CurPoint -= MaxPoint;
        }

        return CurPoint;
    }

    /// <summary>
    /// Makes race spline look as animated
    /// </summary>
    void UpdateRaceSpline()
    {
        // C# remainder keeps the sign of the dividend, so the offset stays between -1 and 0 while
        // scrolling: -0.98 minus 0.05 is -1.03, which becomes -0.03.
        RaceSplineMaterial.mainTextureOffset = new Vector2((RaceSplineMaterial.mainTextureOffset.x -
                Time.deltaTime) % 1, 0);
    }
}
