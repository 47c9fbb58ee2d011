// Stand-in for the UnityEngine engine API: Resources.Load over the placeholder assets folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using StbImageSharp;

namespace UnityEngine
{
    /// <summary>
    /// Loads the assets under Root by path without extension: PNG textures, WAV sounds, OBJ models,
    /// and the text forms .mat (materials) and .prefab (object trees) described in its README.
    /// </summary>
    public static class Resources
    {
        static string root;
        static Dictionary<string, Object> assets = new Dictionary<string, Object>();
        static Dictionary<string, Mesh> meshes = new Dictionary<string, Mesh>();
        static Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        /// <summary>The assets folder; the host sets it at each start of the program, and the assets are read anew.</summary>
        public static string Root
        {
            get { return root; }
            set
            {
                root = value;
                assets.Clear();
                meshes.Clear();
                shaders.Clear();
            }
        }

        /// <summary>
        /// The asset at path, the same object on every call; null where there is none.
        /// </summary>
        public static Object Load(string path)
        {
            Object o;
            if (!assets.TryGetValue(path, out o))
            {
                string d = Path.Combine(Root, Path.GetDirectoryName(path));
                string[] f = Directory.Exists(d) ? Directory.GetFiles(d, Path.GetFileName(path) + ".*") : new string[0];
                o = f.Length == 0 ? null : Read(path, f[0]);
                assets[path] = o;
            }
            return o;
        }

        /// <summary>
        /// Loaded assets stay loaded: nothing changes.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
        }

        /// <summary>
        /// The shader of that name (a file Shaders/NAME.shader), the same object per name; null when absent.
        /// </summary>
        internal static Shader LoadShader(string name)
        {
            Shader s;
            if (!shaders.TryGetValue(name, out s))
            {
                s = File.Exists(Path.Combine(Root, "Shaders", name + ".shader")) ? new Shader(name) : null;
                shaders[name] = s;
            }
            return s;
        }

        static Object Read(string path, string file)
        {
            string n = Path.GetFileName(path);
            switch (Path.GetExtension(file))
            {
                case ".png":
                    ImageResult img = ImageResult.FromMemory(File.ReadAllBytes(file), ColorComponents.RedGreenBlueAlpha);
                    Color32[] c = new Color32[img.Width * img.Height];
                    for (int i = 0; i < c.Length; i++)
                    {
                        int p = ((img.Height - 1 - i / img.Width) * img.Width + i % img.Width) * 4;
                        c[i] = new Color32(img.Data[p], img.Data[p + 1], img.Data[p + 2], img.Data[p + 3]);
                    }
                    Texture2D t = new Texture2D(img.Width, img.Height, TextureFormat.RGBA32, false);
                    t.SetPixels32(c);
                    t.Apply();
                    t.name = n;
                    return t;
                case ".wav":
                    byte[] b = File.ReadAllBytes(file);
                    int ch = BitConverter.ToInt16(b, 22);
                    return new AudioClip(n, BitConverter.ToInt32(b, 40) / (BitConverter.ToInt16(b, 34) / 8) / ch, ch, BitConverter.ToInt32(b, 24));
                case ".mat":
                    Material m = null;
                    foreach (string l in File.ReadAllLines(file))
                    {
                        string[] w = l.Split(' ');
                        if (w[0] == "shader")
                        {
                            m = new Material(LoadShader(w[1]));
                        }
                        else
                        {
                            m.SetTexture(w[1], Load(w[2]) as Texture);
                        }
                    }
                    m.name = n;
                    return m;
                case ".obj":
                    return Prefab(new[] { n + ": MeshFilter=" + path + " MeshRenderer" });
                case ".prefab":
                    return Prefab(File.ReadAllLines(file));
            }
            return null;
        }

        /// <summary>
        /// Builds an asset tree from prefab lines: the first line is the root, children are indented
        /// one space deeper than their parent, "NAME: COMPONENT..." adds components, and "!NAME" is inactive.
        /// </summary>
        static GameObject Prefab(string[] lines)
        {
            GameObject.CreatingAsset = true;
            List<Transform> up = new List<Transform>();
            foreach (string l in lines)
            {
                string s = l.TrimStart(' ');
                int d = l.Length - s.Length;
                string[] p = s.Split(':');
                GameObject g = new GameObject(p[0].TrimStart('!'));
                g.SetActive(!p[0].StartsWith("!"));
                if (d > 0)
                {
                    g.transform.parent = up[d - 1];
                }
                up.RemoveRange(d, up.Count - d);
                up.Add(g.transform);
                if (p.Length > 1)
                {
                    foreach (string c in p[1].Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] r = c.Split('=');
                        Component k = g.AddComponent(FindType(r[0]));
                        if (k is MeshFilter)
                        {
                            ((MeshFilter)k).sharedMesh = LoadMesh(r[1]);
                        }
                        else if (r.Length > 1)
                        {
                            ((Renderer)k).sharedMaterial = Load(r[1]) as Material;
                        }
                    }
                }
            }
            GameObject.CreatingAsset = false;
            return up[0].gameObject;
        }

        static Type FindType(string n)
        {
            foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType("UnityEngine." + n) ?? a.GetType(n);
                if (t != null)
                {
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// The mesh of an OBJ file (v, vt one per vertex, f as vertex numbers), shared by every user.
        /// </summary>
        static Mesh LoadMesh(string path)
        {
            Mesh m;
            if (!meshes.TryGetValue(path, out m))
            {
                List<Vector3> v = new List<Vector3>();
                List<Vector2> uv = new List<Vector2>();
                List<int> tr = new List<int>();
                foreach (string l in File.ReadAllLines(Path.Combine(Root, path + ".obj")))
                {
                    string[] w = l.Split(' ');
                    if (w[0] == "v")
                    {
                        v.Add(new Vector3(F(w[1]), F(w[2]), F(w[3])));
                    }
                    else if (w[0] == "vt")
                    {
                        uv.Add(new Vector2(F(w[1]), F(w[2])));
                    }
                    else
                    {
                        for (int i = 3; i < w.Length; i++)
                        {
                            tr.Add(int.Parse(w[1]) - 1);
                            tr.Add(int.Parse(w[i - 1]) - 1);
                            tr.Add(int.Parse(w[i]) - 1);
                        }
                    }
                }
                m = new Mesh();
                m.name = Path.GetFileName(path);
                m.vertices = v.ToArray();
                m.uv = uv.ToArray();
                m.triangles = tr.ToArray();
                m.RecalculateNormals();
                meshes[path] = m;
            }
            return m;
        }

        static float F(string s)
        {
            return float.Parse(s, CultureInfo.InvariantCulture);
        }
    }
}
