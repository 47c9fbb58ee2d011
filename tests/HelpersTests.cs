/*
 * Tests the static helpers in Helpers, InterfaceHelpers and TouchControl: seeded randoms, stepping
 * and timer functions, the plane mesh with its rotation and tangents, merging renderers into one
 * mesh, and summed bounds. InterfaceTests starts a Run to measure where the title plane and the
 * touch buttons sit in the interface camera's viewport. It then sets Main's two touch positions to
 * check which axes the arrows give. Vector results are compared with a tolerance through Near.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class HelpersTests
{
    /// <summary>
    /// The tolerance bounds the length of the difference vector, not each component on its own.
    /// </summary>
    internal static void Near(Vector3 e, Vector3 a, float tol = 1e-4f)
    {
        Assert.True((e - a).magnitude <= tol, "expected " + e + ", got " + a);
    }

    [Fact]
    public void SeededRandomsStayInRangeAndRepeat()
    {
        HashSet<int> seen = new HashSet<int>();
        int differ = 0;
        // For three seeds and 6001 inputs each, values must lie in range and repeat for the same
        // input, and RandomInt(4) must reach all of 0 to 3. At least 90% of values must change
        // when the seed rises by one: at least 16203 of 18003.
        foreach (int seed in new[] { 0, 7, 149 })
        {
            for (int x = -3000; x <= 3000; x++)
            {
                float f = Helpers.RandomFloat(x, seed);
                Assert.InRange(f, 0f, 1f);
                Assert.Equal(f, Helpers.RandomFloat(x, seed));
                int i = Helpers.RandomInt(4, x, seed);
                Assert.InRange(i, 0, 3);
                seen.Add(i);
                if (f != Helpers.RandomFloat(x, seed + 1))
                {
                    differ++;
                }
            }
        }
        Assert.Equal(4, seen.Count);
        Assert.True(differ > 3 * 6001 * 0.9, "another seed gives other values");
    }

    [Fact]
    public void StepsTimersFractionsSignsAnglesAndSearches()
    {
        float c = 0f;
        List<float> steps = new List<float>();
        // SlowlySetBase moves by at most the step and stops at the target, so 0.9 plus 0.3 gives
        // 1, not 1.2. Rounding to 4 digits absorbs float error.
        for (int i = 0; i < 4; i++)
        {
            steps.Add(c = Helpers.SlowlySetBase(c, 1f, 0.3f));
        }
        Assert.Equal(new[] { 0.3f, 0.6f, 0.9f, 1f }, steps.Select(s => (float)System.Math.Round(s, 4)));
        Assert.Equal(0.7f, Helpers.SlowlySetBase(1f, 0f, 0.3f), 4);

        // Frames of 0.2 s against a 0.4 s period: it fires only once the sum passes the period.
        float keep = Time.frameTime;
        // The frame time is put back right after the calls, before any assert can fail and leave
        // it changed for later tests.
        Time.frameTime = 0.2f;
        float t = 0f;
        bool[] fired = { Helpers.TimerUpdated(ref t, 0.4f), Helpers.TimerUpdated(ref t, 0.4f), Helpers.TimerUpdated(ref t, 0.4f) };
        Time.frameTime = keep;
        // 0.2 + 0.2 only equals the period and does not fire. The third frame, at 0.6, fires and
        // resets the timer to 0 rather than keeping the 0.2 over.
        Assert.Equal(new[] { false, false, true }, fired);
        Assert.Equal(0f, t);

        // With one argument the fraction is dropped toward zero (2.7 to 2, -2.5 to -2). With 3 as
        // the second argument, 7 goes to 6, the multiple of 3 below it.
        Assert.Equal(2f, Helpers.FracInverted(2.7f), 4);
        Assert.Equal(-2f, Helpers.FracInverted(-2.5f), 4);
        Assert.Equal(6f, Helpers.FracInverted(7f, 3f), 4);

        // Zero and NaN both give 0.
        Assert.Equal(new[] { 1f, -1f, 0f, 0f }, new[] { 3f, -0.1f, 0f, float.NaN }.Select(Helpers.sgnExtended));

        Vector2[] d = { new Vector2(0, 1), new Vector2(1, 0), new Vector2(0, -1), new Vector2(-1, 0) };
        // Angles run clockwise from +y and stay within 0 to 360.
        Assert.Equal(new[] { 0f, 90f, 180f, 270f }, d.Select(v => (float)System.Math.Round(Helpers.AngleBetweenTwoPoints(v), 3)));

        int l = 3;
        // The result tells whether the value changed, and l ends up holding the current value.
        Assert.False(Helpers.LastNotEqualCurrent(ref l, 3));
        Assert.True(Helpers.LastNotEqualCurrent(ref l, 5));
        Assert.Equal(5, l);

        // Indices of every match, in list order.
        Assert.Equal(new[] { 1, 3 }, Helpers.FindAllIndex(new List<string> { "a", "bb", "c", "bb" }, s => s.Length == 2));
    }

    [Fact]
    public void PlaneGridRotatesAndGetsTangents()
    {
        // A 2 by 4 plane with 3 vertices a side has vertices row by row, x within a row and z
        // across rows, from (-1,0,-2) to (1,0,2). Each cell has the two triangles (i, i+3, i+4)
        // and (i+1, i, i+4).
        Mesh m = Helpers.InstantiatePlaneMesh(2f, 4f, 3);
        Vector3[] v = m.vertices;
        Assert.Equal(9, v.Length);
        Assert.Equal(new[] { 0, 3, 4, 1, 0, 4, 1, 4, 5, 2, 1, 5, 3, 6, 7, 4, 3, 7, 4, 7, 8, 5, 4, 8 }, m.triangles);
        Near(new Vector3(-1, 0, -2), v[0]);
        Near(new Vector3(0, 0, 0), v[4]);
        Near(new Vector3(1, 0, 2), v[8]);
        // Vertex 7 is column 1 of row 2, so its uv is (0.5, 1).
        Assert.Equal(new Vector2(0.5f, 1f), m.uv[7]);
        Near(new Vector3(2, 0, 4), m.bounds.size);

        // A quarter turn about y around the mesh's own origin: (1,0,2) goes to (2,0,-1).
        Helpers.RotateMesh(m, Quaternion.Euler(0, 90, 0));
        Near(new Vector3(2, 0, -1), m.vertices[8]);
        // Bounds follow the turned vertices, so the x and z sizes swap.
        Near(new Vector3(4, 0, 2), m.bounds.size);

        // u now runs along -z and v along +x, the normal is up: tangent (0,0,-1), handedness -1.
        m.RecalculateNormals();
        Helpers.RecalculateMeshTangents(m);
        Vector4[] tg = m.tangents;
        Assert.Equal(9, tg.Length);
        Assert.All(tg, a => Near(new Vector3(0, 0, -1), new Vector3(a.x, a.y, a.z)));
        Assert.All(tg, a => Assert.Equal(-1f, a.w));
    }

    static GameObject Quad(string name, Vector3 p, Transform parent = null)
    {
        GameObject g = new GameObject(name);
        g.AddComponent<MeshFilter>().sharedMesh = Helpers.InstantiatePlaneMesh();
        g.AddComponent<MeshRenderer>();
        // The parent is set before the position, so p is a world position.
        g.transform.parent = parent;
        g.transform.position = p;
        return g;
    }

    [Fact]
    public void CombineChildrenMergesInWorldSpaceAndBoundsJoinRenderers()
    {
        GameObject a = Quad("a", new Vector3(1, 0, 0));
        // Layer 8 on the target checks that the merged object keeps its layer.
        a.layer = 8;
        GameObject b = new GameObject("b");
        b.transform.position = new Vector3(0, 0, 5);
        b.transform.rotation = Quaternion.Euler(0, 90, 0);
        // c sits under a turned parent and d is scaled and inactive, so the merge must use full
        // world transforms and include inactive objects.
        GameObject c = Quad("c", Vector3.zero, b.transform);
        c.transform.localPosition = new Vector3(2, 0, 0);
        GameObject d = Quad("d", new Vector3(0, 3, 0));
        d.transform.localScale = new Vector3(2, 2, 2);
        d.SetActive(false);
        List<Vector3> world = new List<Vector3>();
        // World vertices are taken before the merge, in the same order a, c, d that the merged
        // mesh uses.
        foreach (GameObject g in new[] { a, c, d })
        {
            world.AddRange(g.GetComponent<MeshFilter>().sharedMesh.vertices.Select(g.transform.localToWorldMatrix.MultiplyPoint3x4));
        }
        Material mat = new Material((Shader)null);

        // The renderers under the given roots are merged into a's mesh. The other objects are
        // destroyed, and a's transform is reset, so the world-space vertices stay where they were.
        Helpers.CombineChildren(new List<Transform> { a.transform, b.transform, d.transform }, mat);

        Mesh m = a.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(12, m.vertexCount);
        for (int i = 0; i < 12; i++)
        {
            Near(world[i], m.vertices[i]);
        }
        int[] q = { 0, 2, 3, 1, 0, 3 };
        // Each quad's triangles are offset by the 4 vertices of every quad before it.
        Assert.Equal(q.Concat(q.Select(i => i + 4)).Concat(q.Select(i => i + 8)), m.triangles);
        Assert.True(b == null && c == null && d == null);
        Assert.Equal(Vector3.zero, a.transform.position);
        Near(Vector3.one, a.transform.localScale);
        Near(Vector3.forward, a.transform.rotation * Vector3.forward);
        Near(Vector3.up, a.transform.rotation * Vector3.up);
        Assert.Same(mat, a.renderer.sharedMaterial);
        Assert.Equal(8, a.layer);
        Assert.True(a.isStatic);

        // Two renderers away from the origin: the sum is their joint box, not grown to the origin.
        GameObject p = new GameObject("p");
        Quad("q1", new Vector3(10, 0, 0), p.transform);
        Quad("q2", new Vector3(12, 0, 2), p.transform);
        // A disabled renderer is left out of the sum.
        Quad("off", new Vector3(30, 0, 0), p.transform).renderer.enabled = false;
        Bounds s = Helpers.GetSummaryBoundsOfAllObjectRenderers(p.transform);
        // With unit quads, q1 spans x 9.5 to 10.5 and q2 reaches 12.5, while z runs from -0.5 to
        // 2.5. That gives centre (11,0,1) and size (3,0,3).
        Near(new Vector3(11, 0, 1), s.center);
        Near(new Vector3(3, 0, 3), s.size);
        // With no renderers, the result is an empty box at the origin.
        Bounds none = Helpers.GetSummaryBoundsOfAllObjectRenderers(new Renderer[0]);
        Assert.Equal(Vector3.zero, none.center);
        Assert.Equal(Vector3.zero, none.size);
    }
}

public class InterfaceTests
{
    /// <summary>
    /// World-space bounds are turned into viewport borders (left, right, bottom, top) through the
    /// interface camera.
    /// </summary>
    static Vector4 Measured(Transform t)
    {
        return InterfaceHelpers.GetBoundsBordersInViewport(t.renderer.bounds, Main.InterfaceCamera);
    }

    /// <summary>Left, right, bottom, top in the viewport of a plane of size s centred at p.</summary>
    static void Placed(Vector2 p, Vector2 s, Vector4 m)
    {
        float[] e = { p.x - s.x / 2, p.x + s.x / 2, p.y - s.y / 2, p.y + s.y / 2 }, g = { m.x, m.y, m.z, m.w };
        // The check fails on the largest of the four border differences.
        Assert.True(e.Zip(g, (x, y) => System.Math.Abs(x - y)).Max() < 1e-4f, "expected " + string.Join(" ", e) + ", measured " + m);
    }

    [Fact]
    public void PlanesMeasureTheirAskedSizeAndTouchesPickAxes()
    {
        Run r = new Run();
        // The title plane fills the whole viewport.
        Placed(new Vector2(0.5f, 0.5f), Vector2.one, Measured(Main.TitleScreenTransform));
        r.ToRace();

        TouchControl.TouchButtonClass[] b = TouchControl.TouchButton;
        // Heights are scaled by 1280/720 so that, on a 1280 by 720 viewport, a button is as many
        // pixels tall as it is wide.
        Vector2 size = new Vector2(TouchControl.bSize, TouchControl.bSize * 1280f / 720f);
        foreach (TouchControl.TouchButtonClass t in b)
        {
            Placed(t.bPosition, size, Measured(t.bTransform));
        }

        // The first touch picks the axis (Up, Down, Left, Right in turn), the second only adds the
        // other axis; a second touch alone does nothing.
        Vector2 none = Vector2.zero;
        Vector2 u = b[0].bPosition, d = b[1].bPosition, lt = b[2].bPosition, rt = b[3].bPosition;
        // A second touch on the first touch's axis is ignored: Up then Down stays (0,1), and the
        // same arrow twice counts once.
        var cases = new (Vector2 first, Vector2 second, Vector2 hv)[]
        {
            (u, none, new Vector2(0, 1)), (u, rt, new Vector2(1, 1)), (u, d, new Vector2(0, 1)),
            (d, lt, new Vector2(-1, -1)), (lt, lt, new Vector2(-1, 0)), (lt, u, new Vector2(-1, 1)),
            (rt, d, new Vector2(1, -1)), (none, rt, Vector2.zero),
        };
        foreach (var k in cases)
        {
            Main.TouchPosition = k.first;
            Main.Touch2Position = k.second;
            Assert.Equal(k.hv, TouchControl.GetHVBasedOnTouch(false));
        }
    }
}
