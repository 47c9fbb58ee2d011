/*
 * Static mesh and math helpers: value easing, seeded hash randoms, a frame timer, angles, signs,
 * bounds, and mesh tools that scale, rotate, build, combine, add tangents to or export meshes as
 * OBJ text. The mesh tools read a copy of a mesh array, edit it, assign it back and recalculate
 * bounds. The bounds helpers chain together: the Transform overload gathers child renderers, and
 * the centering helper subtracts their merged center.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Helpers Class
/// </summary>
public class Helpers : MonoBehaviour
{
	#region Enums
	public enum Orientation : int
	{
	    Horizontal,
	    Vertical
	}
	#endregion
	
	#region Math
	/// <summary>
	/// Steps c toward n by step on each call and snaps to n once within step; e.g. c 0, n 1 and
	/// step 0.3 give 0.3, 0.6, 0.9, then 1.
	/// </summary>
	public static float SlowlySetBase(float c, float n, float step)
	{
		if (c!=n)
		{
			if (c>n+step) c -= step;
			else
			if (c<n-step) c += step; else
			c = n;
		}
		return c;
	}
	
	public static void ScaleMesh(Mesh m, Vector3 s)
	{
		Vector3[] vertices = m.vertices;
		for (int i = 0; i < vertices.Length; i++)
			vertices[i] = Vector3.Scale(vertices[i], s);
		m.vertices = vertices;
		m.RecalculateBounds();
	}
	
	public static void ScaleObjectMesh(GameObject g, Vector3 s)
	{
		// Edits the shared mesh, so every object using that mesh changes too.
		ScaleMesh(g.GetComponent<MeshFilter>().sharedMesh, s);
	}
	
	public static float RandomFloat(int x, int seed)
    {
        // The same x and seed always give the same value. Masking with int.MaxValue clears the
        // sign after wrapping multiplication, and subtracting from 1 then taking Abs keeps the
        // result between 0 and 1.
        int n = (x + seed * 57);
        return Mathf.Abs(1f - ((n * ((n * n * 15731) + 789221) + 1376312589) & int.MaxValue) / 1073741824f);
    }
 
    public static int RandomInt(int IntCount, int x, int seed)
    {
        // Turns the 0..1 value into a slice index: IntCount 4 and a float of 0.6 give 0.6 / 0.25 =
        // 2.4, truncated to 2.
        float randomFloat = RandomFloat(x, seed);
        float intFrac = 1f / IntCount;
        return (int)(randomFloat / intFrac);
    }
 
    public static float RandomRange(float From, float UpTo, int x, int seed)
    {
        // Linear map onto the range: From 2, UpTo 6 and a hashed 0.25 give 3.
        float D = UpTo - From;
        return RandomFloat(x, seed) * D + From;
    }
	
	public static bool TimerUpdated(ref float TimerUpdateTime, float TimerUpdateTimePeriod)
	{
		// Call once per frame with a field the caller keeps. When the running sum passes the
		// period it resets to 0 and drops any overshoot, so with period 0.5 and 0.2 s frames it
		// fires on the third frame.
		bool TimeToUpdate = false;
        TimerUpdateTime += Time.deltaTime;
        if (TimerUpdateTime > TimerUpdateTimePeriod)
        {
            TimerUpdateTime = 0;
            TimeToUpdate = true;
        }
		return TimeToUpdate;
	}
	
	public static Vector2 Abs(Vector2 vec)
	{
		return new Vector2(Mathf.Abs(vec.x), Mathf.Abs(vec.y));
	}
	
	public static Vector3 Abs(Vector3 vec)
	{
		return new Vector3(Mathf.Abs(vec.x), Mathf.Abs(vec.y), Mathf.Abs(vec.z));
	}
	
	public static float FracInverted(float v, float FracValue = 1.0f)
	{
		// The remainder keeps the sign of v, so this truncates toward zero to a multiple of
		// FracValue: 2.7 gives 2 and -2.5 gives -2.
		float fr = v % FracValue;
		return v - fr;
	}
	#endregion
	
	#region Utils
	public static string MeshToString(MeshFilter mf, string meshName)
	{ 
        // Writes Wavefront OBJ text with x negated on positions and normals and each triangle's
        // winding reversed to match the mirror. Each submesh indexes mats, so the renderer needs
        // at least as many shared materials as the mesh has submeshes.
        Mesh m = mf.mesh;
        Material[] mats = mf.renderer.sharedMaterials;
 
        StringBuilder r = new StringBuilder();
        r.Append("g ").Append(meshName).Append("\n");
        foreach(Vector3 v in m.vertices)
        {
            r.Append(string.Format("v {0} {1} {2}\n",-v.x,v.y,v.z));
        }
        r.Append("\n");
        foreach(Vector3 v in m.normals)
        {
            r.Append(string.Format("vn {0} {1} {2}\n",-v.x,v.y,v.z));
        }
        r.Append("\n");
        foreach(Vector3 v in m.uv)
        {
            r.Append(string.Format("vt {0} {1}\n",v.x,v.y));
        }
        for(int matN = 0, matNMAX = m.subMeshCount; matN < matNMAX; matN++)
        {
            r.Append("\n");
            r.Append("usemtl ").Append(mats[matN].name).Append("\n");
            r.Append("usemap ").Append(mats[matN].name).Append("\n");
          
            int[] triangles = m.GetTriangles(matN);
            // OBJ indices start at 1. One index serves position, UV and normal because Unity
            // stores them per vertex.
            for(int i=0;i<triangles.Length;i+=3)
            {
                r.Append(string.Format("f {0}/{0}/{0} {1}/{1}/{1} {2}/{2}/{2}\n", 
                triangles[i]+1, triangles[i+2]+1, triangles[i+1]+1));
            }
		}
        return r.ToString();
    }
	public static void MeshToFile(MeshFilter mf, string filename, string meshName) 
	{
		System.IO.File.WriteAllText(filename, MeshToString(mf, meshName));
	}	
	
	
	//angle in radians off North
	public static float RadianAngleBetweenTwoPoints(Vector2 delta)
	{ return Mathf.Atan2(delta.x, delta.y); }

	//angle in degrees off North, but < 360.
	public static float AngleBetweenTwoPoints(Vector2 delta)
	{
		const float RadToDegF = (180.0f/Mathf.PI); 
		// Atan2 with x first measures from +y toward +x. Negatives wrap, so (-1, 0) gives -90,
		// which is returned as 270.
		float value = RadianAngleBetweenTwoPoints(delta)*RadToDegF;
		if (value<0)
		value += 360.0f;
		return value;
	}
	
	public static void RecalculateMeshTangents (Mesh mesh) 
	{
        //speed up math by copying the mesh arrays
        int[] triangles = mesh.triangles;
        // Arrays are copied once up front. The mesh needs UVs and normals on every vertex.
        Vector3[] vertices = mesh.vertices;
        Vector2[] uv = mesh.uv;
        Vector3[] normals = mesh.normals;
 
        //variable definitions
        int triangleCount = triangles.Length;
        int vertexCount = vertices.Length;
 
        // Per-vertex sums of the UV s and t directions of each adjoining triangle.
        Vector3[] tan1 = new Vector3[vertexCount];
        Vector3[] tan2 = new Vector3[vertexCount];
 
        Vector4[] tangents = new Vector4[vertexCount];
Profiler.BeginSample ("Start Tangent");
        for (long a = 0; a < triangleCount; a += 3) 
		{
            long i1 = triangles[a + 0];
            long i2 = triangles[a + 1];
            long i3 = triangles[a + 2];
 
            Vector3 v1 = vertices[i1];
            Vector3 v2 = vertices[i2];
            Vector3 v3 = vertices[i3];
 
            Vector2 w1 = uv[i1];
            Vector2 w2 = uv[i2];
            Vector2 w3 = uv[i3];
 
            Vector3 v2v1 = v2 - v1;
            Vector3 v3v1 = v3 - v1;
            Vector2 w2w1 = w2 - w1;
            Vector2 w3w1 = w3 - w1;
 
            // r is the determinant of the UV edges. For degenerate UVs it is 0, so r1 becomes 0
            // and the triangle adds nothing instead of dividing by zero.
            float r = w2w1.x * w3w1.y - w3w1.x * w2w1.y;
            float r1 = r == 0 ? 0 : 1.0f / r;
            Vector3 sdir = new Vector3(w3w1.y * v2v1.x - w2w1.y * v3v1.x, w3w1.y * v2v1.y - w2w1.y * v3v1.y, w3w1.y * v2v1.z - w2w1.y * v3v1.z) * r1;
            Vector3 tdir = new Vector3(w2w1.x * v3v1.x - w3w1.x * v2v1.x, w2w1.x * v3v1.y - w3w1.x * v2v1.y, w2w1.x * v3v1.z-w3w1.x * v2v1.z) * r1;
 
            tan1[i1] += sdir;
            tan1[i2] += sdir;
            tan1[i3] += sdir;
 
            tan2[i1] += tdir;
            tan2[i2] += tdir;
            tan2[i3] += tdir;
        }
Profiler.EndSample ();
Profiler.BeginSample ("End Tangent");
        for (long a = 0; a < vertexCount; a++)
        {
            Vector3 n = normals[a];
            Vector3 t = tan1[a];
 
            // Makes the summed tangent perpendicular to the normal and of unit length.
            Vector3.OrthoNormalize(ref n, ref t);
 
			// w holds handedness: it is -1 when tan2 opposes cross(n, t), as happens on mirrored
			// UVs, and Mathf.Sign gives 1 for zero.
			float ww = Mathf.Sign(Vector3.Dot(Vector3.Cross(n, t), tan2[a]));
            tangents[a] = new Vector4(t.x, t.y, t.z, ww);
		}
Profiler.EndSample ();
        mesh.tangents = tangents;
    }
	
	/// <summary>
	/// Merges every MeshFilter under the listed transforms into t[0] and destroys the other roots,
	/// so t must be non-empty and t[0] needs a MeshFilter.
	/// </summary>
	public static void CombineChildren(List<Transform> t, Material m)
	{
		List<MeshFilter> meshFilters  = new List<MeshFilter> ();
		for(int i=0; i<t.Count; i++){
			t[i].gameObject.SetActive(true);
			MeshFilter[] filtersChildren = t[i].GetComponentsInChildren<MeshFilter> ();
			for(int j=0; j<filtersChildren.Length; j++){
				meshFilters.Add(filtersChildren[j]);
			}
		}
		
		int meshCount = meshFilters.Count;
		CombineInstance[] combine = new CombineInstance[meshCount];
		LayerMask layer = (LayerMask)t[0].gameObject.layer;
		
		for (int i = 0; i < meshCount; i++)
		{
			combine[i].mesh = meshFilters[i].sharedMesh;
			// World matrices are read before anything is destroyed, so the combined vertices are
			// in world space.
			combine[i].transform = meshFilters[i].transform.localToWorldMatrix;
		}
		
		for(int i=1; i<t.Count; i++){
			GameObject.DestroyImmediate(t[i].gameObject);	
		}
		
		MeshFilter meshFilter = t[0].gameObject.GetComponent<MeshFilter>();
       	meshFilter.mesh = new Mesh();
		meshFilter.mesh.MarkDynamic();
        meshFilter.mesh.CombineMeshes(combine);
		
		// Because the vertices are in world space, t[0] needs an identity transform to show them
		// where the sources were.
		t[0].position = Vector3.zero;
		t[0].rotation = Quaternion.identity;
		t[0].localScale = new Vector3(1,1,1);
		
		if(t[0].renderer != null){
			t[0].renderer.material = m;
		}
		
		meshFilter.mesh.RecalculateBounds();
		t[0].gameObject.layer = (int)layer;
		t[0].gameObject.isStatic = true;
	}
	
	public static Bounds GetSummaryBoundsOfAllObjectRenderers(Renderer[] gRenderers, bool OnlyEnabledRenderers = true)
	{
		// The first bounds seed the result so the default box at the origin is not encapsulated.
		// An empty array returns that zero-sized default.
		bool IsFirst = true;
		Bounds gBounds = new Bounds();
		
		foreach (Renderer gRenderer in gRenderers)
		{ 
			if (OnlyEnabledRenderers && !gRenderer.enabled) { continue; }
			Bounds gRendererBounds = gRenderer.bounds;
			if (IsFirst)
			{
				IsFirst = false;
				gBounds = gRendererBounds;
			}
			else
			{
				gBounds.Encapsulate(gRendererBounds);
			}
		}
		
		return gBounds;
	}

	public static Bounds GetSummaryBoundsOfAllObjectRenderers(Transform t, bool OnlyEnabledRenderers = true)
	{
		return GetSummaryBoundsOfAllObjectRenderers(t.GetComponentsInChildren<Renderer>(), OnlyEnabledRenderers);
	}	
	
	public static Vector3 GetGameObjectAddPositionForCentering(Transform t)
	{
		return GetGameObjectAddPositionForCentering(t, GetSummaryBoundsOfAllObjectRenderers(t));
	}
	
	/// <summary>
	/// Gives the shift that moves the bounds center onto the position: position (0,0,0) and center
	/// (2,0,1) give (-2,0,-1).
	/// </summary>
	public static Vector3 GetGameObjectAddPositionForCentering(Transform t, Bounds b)
	{
        //gameobject center - bounds of objects of the combination: return for fixed combine of the parent object
        return (t.position - b.center); 
	}	
	
/// <summary>
/// Builds a flat XZ grid centered on the origin with VerticesRowCount vertices per side, at least
/// 2, and UVs over 0..1. For example, 3 per side gives 9 vertices, 4 quads and 24 indices.
/// </summary>
public static Mesh InstantiatePlaneMesh(float width = 1.0f, float length = 1.0f, int VerticesRowCount = 2)
    {
        Mesh mesh = new Mesh();
        int RowCountMinus1 = VerticesRowCount - 1;
        int RowCountPlus1 = VerticesRowCount + 1;

        int TotalVerticesCount = VerticesRowCount * VerticesRowCount;
        var vertices = new Vector3[TotalVerticesCount];
        var uvs = new Vector2[TotalVerticesCount];
        var triangles = new int[RowCountMinus1 * RowCountMinus1 * 6];

        float ScaleTexX = RowCountMinus1;
        float sx = width / ScaleTexX;
        float sz = length / ScaleTexX;
        Vector3 shiftToCenter = new Vector3(-width * 0.5f, 0.0f, -length * 0.5f);

        for (int i = 0; i < VerticesRowCount; i++)
            for (int j = 0; j < VerticesRowCount; j++)
            {
                int index = i * VerticesRowCount + j;
                vertices[index] = new Vector3(j * sx, 0, i * sz) + shiftToCenter;
                uvs[index] = new Vector2(j / ScaleTexX, i / ScaleTexX);

                if ((i < RowCountMinus1) && (j < RowCountMinus1))
                {
                    // indM is the quad's diagonal corner, one row and one column on, and p gives
                    // each quad six index slots. With 3 per side, index 4 gives indM 8 and p 18,
                    // making triangles 4,7,8 and 5,4,8.
                    int indM = index + RowCountPlus1;
                    int p = (i * RowCountMinus1 + j) * 6;
                    {
                        triangles[p + 0] = index;
                        triangles[p + 1] = index + VerticesRowCount;
                        triangles[p + 2] = indM;

                        triangles[p + 3] = index + 1;
                        triangles[p + 4] = index;
                        triangles[p + 5] = indM;
                    }
                }
            }

        mesh.MarkDynamic();
        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = triangles;

        mesh.Optimize();
        mesh.RecalculateBounds();
        return mesh;
    }

public static void RotateMesh(Mesh m, Quaternion r)
	{
		// Rotates each vertex about the mesh's local origin.
		Vector3[] sourceVertices = m.vertices;
		Vector3[] verticesDest = new Vector3[sourceVertices.Length];

        for (int i = 0; i < sourceVertices.Length; i++)
            verticesDest[i] = r * sourceVertices[i];

        m.MarkDynamic();
		m.vertices = verticesDest;
		m.RecalculateBounds();
	}	
	#endregion
	
	#region Quality
	public static void LookAtCameraWithConstantView(ref Transform t, Camera c)
	{
		// Forward becomes the camera's backward and up becomes the camera's up, so t stays
		// parallel to the view plane wherever it sits.
		t.LookAt(t.position + (c.transform.rotation * (Vector3.back)), c.transform.rotation * Vector3.up);
	}	

	public static int GetLayerCullingMask(string ln)
	{
		// Returns a single-bit mask for the named layer; layer 8 gives 256.
		return 1 << LayerMask.NameToLayer(ln);
	}	
	#endregion

	public static bool LastNotEqualCurrent<T>(ref T l, T c)
	{
		// l - value, that holds previous value for comparison
		// comparison will return whether values are different
		// l will be updated with newer value when comparison returns true

        bool result = false;
        if (!object.Equals(l, c))
        {
            result = true;
            l = c;
        }
        return result;
    }
    
    #region Resolution
    static public float GetResolutionAspect()
    {
        return ((float)Screen.width / Screen.height);
    }
    #endregion
	
	#region Sign
	static public float sgnExtended(float a)
	{
		// Unlike Mathf.Sign, zero returns 0. NaN also returns 0, since neither test holds.
		float m = 0;
		if (a>0)
		m = 1;
		if (a<0)
		m = -1;
		return m;
	}	
	#endregion
	
	#region FIND
    public static List<int> FindAllIndex<T>(List<T> container, Predicate<T> match)
    {
        // Matches are found first, then each one is looked up with IndexOf in the full list,
        // from just after the index found before it, so equal matches give their own indexes.
        var res = container.FindAll(match);
        List<int> IndexList = new List<int>();
        foreach (T value in res)
        {
            IndexList.Add(container.IndexOf(value, IndexList.Count > 0 ? IndexList[IndexList.Count - 1] + 1 : 0));
        }
        return IndexList;
    }	
	#endregion	
}
