// Stand-in for the UnityEngine engine API: meshes, mesh filters, renderers, materials, shaders and textures (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Vertices, triangles (one list a submesh) and their per-vertex data. Arrays are copied in and out, as in the engine.
    /// </summary>
    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };
        Vector2[] uvs = new Vector2[0];
        Vector2[] uvs2 = new Vector2[0];
        Vector3[] norms = new Vector3[0];
        Vector4[] tans = new Vector4[0];
        Color32[] cols = new Color32[0];
        public Bounds bounds;

        public Vector3[] vertices
        {
            get { return (Vector3[])verts.Clone(); }
            set { verts = (Vector3[])value.Clone(); }
        }

        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] s in subMeshes)
                {
                    all.AddRange(s);
                }
                return all.ToArray();
            }
            set
            {
                subMeshes = new List<int[]> { (int[])value.Clone() };
                RecalculateBounds();
            }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])uvs.Clone(); }
            set { uvs = (Vector2[])value.Clone(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])norms.Clone(); }
            set { norms = (Vector3[])value.Clone(); }
        }

        public Vector4[] tangents
        {
            get { return (Vector4[])tans.Clone(); }
            set { tans = (Vector4[])value.Clone(); }
        }

        public Color32[] colors32
        {
            get { return (Color32[])cols.Clone(); }
            set { cols = (Color32[])value.Clone(); }
        }

        public int vertexCount
        {
            get { return verts.Length; }
        }

        public int subMeshCount
        {
            get { return subMeshes.Count; }
            set
            {
                while (subMeshes.Count < value)
                {
                    subMeshes.Add(new int[0]);
                }
                subMeshes.RemoveRange(value, subMeshes.Count - value);
            }
        }

        public int[] GetTriangles(int submesh)
        {
            return (int[])subMeshes[submesh].Clone();
        }

        public void SetTriangles(int[] t, int submesh)
        {
            subMeshes[submesh] = (int[])t.Clone();
            RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Bounds b = new Bounds(verts[0], Vector3.zero);
            foreach (Vector3 v in verts)
            {
                b.Encapsulate(v);
            }
            bounds = b;
        }

        /// <summary>Each vertex gets the normalized sum of the normals of the triangles that use it.</summary>
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[verts.Length];
            int[] t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 f = Vector3.Cross(verts[t[i + 1]] - verts[t[i]], verts[t[i + 2]] - verts[t[i]]).normalized;
                n[t[i]] += f;
                n[t[i + 1]] += f;
                n[t[i + 2]] += f;
            }
            for (int i = 0; i < n.Length; i++)
            {
                n[i] = n[i].normalized;
            }
            norms = n;
        }

        /// <summary>
        /// The body is empty, so the mesh is not marked for frequent updates the way Unity's
        /// MarkDynamic marks it.
        /// </summary>
        public void MarkDynamic()
        {
        }

        /// <summary>
        /// The body is empty, so vertex and index data keep their order, whereas Unity's Optimize
        /// reorders them.
        /// </summary>
        public void Optimize()
        {
        }

        /// <summary>Joins the meshes, each moved by its instance's matrix, into this one (one submesh, or one each).</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            List<Vector3> v = new List<Vector3>();
            List<Vector3> n = new List<Vector3>();
            List<Vector2> u = new List<Vector2>();
            List<Color32> c = new List<Color32>();
            List<int[]> subs = new List<int[]>();
            List<int> merged = new List<int>();
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null)
                {
                    continue;
                }
                Matrix4x4 mx = useMatrices ? ci.transform : Matrix4x4.identity;
                int b = v.Count;
                foreach (Vector3 p in m.verts)
                {
                    v.Add(mx.MultiplyPoint3x4(p));
                }
                foreach (Vector3 p in m.norms)
                {
                    n.Add(mx.MultiplyVector(p).normalized);
                }
                u.AddRange(m.uvs.Length == m.verts.Length ? m.uvs : new Vector2[m.verts.Length]);
                c.AddRange(m.cols.Length == m.verts.Length ? m.cols : new Color32[0]);
                int[] t = Array.ConvertAll(m.GetTriangles(Math.Min(ci.subMeshIndex, m.subMeshCount - 1)), i => i + b);
                if (mergeSubMeshes)
                {
                    merged.AddRange(t);
                }
                else
                {
                    subs.Add(t);
                }
            }
            // Only positions, normals, uv, colours and triangles are combined, and uv2 and
            // tangents keep their old arrays, whereas Unity combines those as well.
            verts = v.ToArray();
            norms = n.Count == v.Count ? n.ToArray() : new Vector3[0];
            uvs = u.ToArray();
            cols = c.Count == v.Count ? c.ToArray() : new Color32[0];
            subMeshes = mergeSubMeshes ? new List<int[]> { merged.ToArray() } : subs;
            RecalculateBounds();
        }

        internal override Object Clone()
        {
            Mesh m = (Mesh)base.Clone();
            m.subMeshes = new List<int[]>(subMeshes);
            return m;
        }
    }

    /// <summary>
    /// One mesh with the matrix that moves it, for Mesh.CombineMeshes.
    /// </summary>
    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    /// <summary>
    /// Holds the mesh of an object. `mesh` gives the object its own copy the first time it is read.
    /// </summary>
    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        bool owned;

        public Mesh mesh
        {
            get
            {
                if (!owned && sharedMesh != null)
                {
                    // The copy is made through Instantiate and so is named with "(Clone)", whereas
                    // Unity names a mesh instance with " Instance".
                    sharedMesh = (Mesh)Instantiate(sharedMesh);
                    owned = true;
                }
                return sharedMesh;
            }
            set
            {
                sharedMesh = value;
                owned = true;
            }
        }

        internal override Object Clone()
        {
            MeshFilter f = (MeshFilter)base.Clone();
            f.owned = false;
            return f;
        }
    }

    /// <summary>
    /// The materials of an object; `bounds` is the world-space box of its mesh's bounds.
    /// </summary>
    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        bool owned;
        public bool enabled = true;
        public bool castShadows = true;
        public bool receiveShadows = true;

        public Material sharedMaterial
        {
            get { return mats.Length > 0 ? mats[0] : null; }
            set
            {
                mats = (Material[])mats.Clone();
                if (mats.Length == 0)
                {
                    mats = new Material[1];
                }
                mats[0] = value;
                owned = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])mats.Clone(); }
            set
            {
                mats = (Material[])value.Clone();
                owned = false;
            }
        }

        public Material material
        {
            get
            {
                if (!owned && mats.Length > 0 && mats[0] != null)
                {
                    // The copy is made through Instantiate and so is named with "(Clone)", whereas
                    // Unity names a material instance with " (Instance)".
                    sharedMaterial = (Material)Instantiate(mats[0]);
                    owned = true;
                }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                owned = true;
            }
        }

        public Material[] materials
        {
            // The shared materials are returned without copies, unlike Unity, which instantiates
            // each material the first time this is read.
            get { return sharedMaterials; }
            set { sharedMaterials = value; }
        }

        public Bounds bounds
        {
            get
            {
                MeshFilter mf = GetComponent<MeshFilter>();
                if (mf == null || mf.sharedMesh == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                Bounds lb = mf.sharedMesh.bounds;
                Matrix4x4 m = transform.localToWorldMatrix;
                Bounds wb = new Bounds(m.MultiplyPoint3x4(lb.center), Vector3.zero);
                Vector3 e = lb.extents;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 off = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    wb.Encapsulate(m.MultiplyPoint3x4(lb.center + off));
                }
                return wb;
            }
        }

        internal override Object Clone()
        {
            Renderer r = (Renderer)base.Clone();
            r.mats = (Material[])mats.Clone();
            r.owned = false;
            return r;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    /// <summary>
    /// A shader, known by name; nothing is drawn.
    /// </summary>
    public class Shader : Object
    {
        internal Shader(string name)
        {
            this.name = name;
        }

        public static Shader Find(string name)
        {
            return Resources.LoadShader(name);
        }
    }

    /// <summary>
    /// A shader with the values set on it: colours, floats, vectors, textures with their offsets and scales.
    /// </summary>
    public class Material : Object
    {
        public Shader shader;
        Dictionary<string, object> values = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        T Get<T>(string key, T fallback)
        {
            return values.TryGetValue(key, out object v) ? (T)v : fallback;
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset("_MainTex"); }
            set { SetTextureOffset("_MainTex", value); }
        }

        public void SetColor(string n, Color c)
        {
            values[n] = c;
        }

        public Color GetColor(string n)
        {
            return Get(n, Color.white);
        }

        public void SetFloat(string n, float f)
        {
            values[n] = f;
        }

        public float GetFloat(string n)
        {
            return Get(n, 0f);
        }

        public void SetVector(string n, Vector4 v)
        {
            values[n] = v;
        }

        public Vector4 GetVector(string n)
        {
            return Get(n, Vector4.zero);
        }

        public void SetTexture(string n, Texture t)
        {
            values[n] = t;
        }

        public Texture GetTexture(string n)
        {
            return Get<Texture>(n, null);
        }

        public void SetTextureOffset(string n, Vector2 o)
        {
            values[n + "_Offset"] = o;
        }

        public Vector2 GetTextureOffset(string n)
        {
            return Get(n + "_Offset", Vector2.zero);
        }

        public void SetTextureScale(string n, Vector2 s)
        {
            values[n + "_Scale"] = s;
        }

        public Vector2 GetTextureScale(string n)
        {
            return Get(n + "_Scale", Vector2.one);
        }

        internal override Object Clone()
        {
            Material m = (Material)base.Clone();
            m.values = new Dictionary<string, object>(values);
            return m;
        }
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        DXT1 = 10,
        DXT5 = 12
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    /// <summary>
    /// Base of textures.
    /// </summary>
    public class Texture : Object
    {
        public int width;
        public int height;
        public TextureWrapMode wrapMode;
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    /// <summary>
    /// A texture whose pixels are kept as Color32, rows from the bottom up.
    /// </summary>
    public class Texture2D : Texture
    {
        Color32[] pixels;
        public TextureFormat format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            // The mipmap flag and the linear flag of the constructors are ignored, and no mip
            // levels are kept.
            pixels = new Color32[width * height];
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear) : this(width, height, format, mipmap)
        {
        }

        /// <summary>
        /// The mip level is ignored and the full image is always returned.
        /// </summary>
        public Color32[] GetPixels32(int miplevel = 0)
        {
            return (Color32[])pixels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            // The length of the array is not checked against width times height, unlike Unity,
            // which rejects an array of the wrong size.
            pixels = (Color32[])colors.Clone();
        }

        /// <summary>
        /// None of the Apply overloads does anything, whereas Unity uploads the pixels to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        /// <summary>
        /// The body is empty, so the texture and its format stay unchanged, whereas Unity
        /// compresses the texture to a DXT format.
        /// </summary>
        public void Compress(bool highQuality)
        {
        }

        /// <summary>The pixels as a PNG file's bytes (top row first, as PNG has it).</summary>
        public byte[] EncodeToPNG()
        {
            byte[] data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[(height - 1 - y) * width + x];
                    int i = (y * width + x) * 4;
                    data[i] = c.r;
                    data[i + 1] = c.g;
                    data[i + 2] = c.b;
                    data[i + 3] = c.a;
                }
            }
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }

        internal override Object Clone()
        {
            Texture2D t = (Texture2D)base.Clone();
            t.pixels = (Color32[])pixels.Clone();
            return t;
        }
    }
}
