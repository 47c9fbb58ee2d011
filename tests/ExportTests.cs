using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;
using UnityEngine;
using Xunit;
using static Run;

public class ExportTests
{
    /// <summary>The vectors of the OBJ lines that start with tag and a space.</summary>
    static List<Vector3> Vectors(string[] obj, string tag)
    {
        return obj.Where(l => l.StartsWith(tag + " ")).Select(l => l.Split(' ')).Select(w => new Vector3(F(w[1]), F(w[2]), F(w[3]))).ToList();
    }

    [Fact]
    public void StartWithGrassBatchGenerationWritesTheCombinedBatchAsObj()
    {
        string cwd = Directory.GetCurrentDirectory();
        string dir = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "Assets/Resources/Meshes"));
        string[] obj;
        try
        {
            Directory.SetCurrentDirectory(dir);
            Assert.Equal("MainMenu", new Run(beforeStart: () => Main.GenerateBaseGrassBatchMesh = true).Show("screen"));
            obj = File.ReadAllLines(Path.Combine(dir, "Assets/Resources/Meshes/GrassBatch.obj"));
        }
        finally
        {
            Directory.SetCurrentDirectory(cwd);
        }

        // The grass quad (4 corners at +-0.5 in x and y, 2 triangles) scaled by 1.65, 1.1, 1.65, 8x8
        // times, each at its cell of 2 units (+-1) from -8, turned about y, merged in world space.
        Assert.Equal("g GrassBatch", obj[0]);
        List<Vector3> v = Vectors(obj, "v");
        Assert.Equal(256, v.Count);
        List<Vector3> n = Vectors(obj, "vn");
        Assert.Equal(256, n.Count);
        Assert.Equal(256, obj.Count(l => l.StartsWith("vt ")));
        for (int j = 0; j < 64; j++)
        {
            // Written with x negated: the instance at column j % 8 lies at x = -(column * 2 - 8).
            List<Vector3> q = v.GetRange(j * 4, 4);
            Vector3 c = (q[0] + q[1] + q[2] + q[3]) / 4;
            Assert.InRange(-c.x - (j % 8 * 2 - 8), -1.0001f, 1.0001f);
            Assert.InRange(c.z - (j / 8 * 2 - 8), -1.0001f, 1.0001f);
            Assert.Equal(new[] { -0.55f, -0.55f, 0.55f, 0.55f }, q.Select(p => (float)Math.Round(p.y, 4)));
            Assert.All(q, p => Assert.Equal(0.825f, new Vector2(p.x - c.x, p.z - c.z).magnitude, 3));
        }
        Assert.Equal(new[] { "usemtl Grass", "usemap Grass" }, obj.Where(l => l.StartsWith("use")));
        string[] faces = obj.Where(l => l.StartsWith("f ")).ToArray();
        string[] expected = Enumerable.Range(0, 64).SelectMany(j => new[] { new[] { 1, 3, 4 }, new[] { 1, 2, 3 } }
            .Select(t => "f " + string.Join(" ", t.Select(i => i + j * 4 + "/" + (i + j * 4) + "/" + (i + j * 4))))).ToArray();
        Assert.Equal(expected, faces);
        // Normals and winding are mirrored with the positions: each face's written corners turn
        // about its written normal, as OBJ reads them.
        foreach (int[] f in faces.Select(l => l.Split(' ').Skip(1).Select(c => int.Parse(c.Split('/')[0]) - 1).ToArray()))
        {
            Assert.True(Vector3.Dot(Vector3.Cross(v[f[1]] - v[f[0]], v[f[2]] - v[f[0]]), n[f[0]]) > 0);
        }
        // The batch is one holder over the merged copy, so destroying it leaves no copy behind.
        GameObject batch = Main.GetBaseGrassBatch(2, 1f, 2f);
        Assert.Equal(1, batch.transform.childCount);
        Assert.Equal(16, batch.GetComponentInChildren<MeshFilter>().sharedMesh.vertexCount);

        // One usemtl a submesh, each followed by its own faces.
        GameObject g = new GameObject("two");
        Mesh m = Helpers.InstantiatePlaneMesh();
        m.subMeshCount = 2;
        m.SetTriangles(new[] { 0, 2, 3 }, 0);
        m.SetTriangles(new[] { 1, 0, 3 }, 1);
        g.AddComponent<MeshFilter>().sharedMesh = m;
        Material a = new Material((Shader)null) { name = "A" }, b = new Material((Shader)null) { name = "B" };
        g.AddComponent<MeshRenderer>().sharedMaterials = new[] { a, b };
        string file = Path.Combine(dir, "two.obj");
        Helpers.MeshToFile(g.GetComponent<MeshFilter>(), file, "Two");
        Assert.Equal(new[] { "usemtl A", "usemap A", "f 1/1/1 4/4/4 3/3/3", "", "usemtl B", "usemap B", "f 2/2/2 4/4/4 1/1/1" },
            File.ReadAllLines(file).SkipWhile(l => !l.StartsWith("usemtl")));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void SavedTextureIsAPngOfItsPixels()
    {
        Texture2D t = new Texture2D(3, 2);
        Color32[] px = Enumerable.Range(0, 6).Select(i => new Color32((byte)(i * 40), (byte)(255 - i), (byte)i, (byte)(100 + i))).ToArray();
        t.SetPixels32(px);
        string keep = Application.dataPath;
        string dir = Path.Combine(Path.GetTempPath(), "png-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // A longer file already there is replaced, not overwritten in part.
        File.WriteAllBytes(Path.Combine(dir, "t.png"), new byte[100000]);
        Application.dataPath = dir;
        try
        {
            TextureHelpers.SaveTextureToFile(t, "t.png");
        }
        finally
        {
            Application.dataPath = keep;
        }
        ImageResult img = ImageResult.FromMemory(File.ReadAllBytes(Path.Combine(dir, "t.png")), ColorComponents.RedGreenBlueAlpha);
        Assert.Equal((3, 2), (img.Width, img.Height));
        // PNG rows run from the top: its first row is the texture's row 1.
        byte[] e = new[] { 3, 4, 5, 0, 1, 2 }.SelectMany(i => new[] { px[i].r, px[i].g, px[i].b, px[i].a }).ToArray();
        Assert.Equal(e, img.Data);
        Directory.Delete(dir, true);
    }
}
