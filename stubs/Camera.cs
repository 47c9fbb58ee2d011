// Stand-in for the UnityEngine engine API: cameras with their projection, layers and lights (nothing is drawn).
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    /// <summary>
    /// A perspective or orthographic camera: it keeps what is set on it and maps world points to the viewport and back.
    /// </summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public int cullingMask = -1;
        public Color backgroundColor;
        public float aspect
        {
            get { return (float)Screen.width / Screen.height; }
        }

        /// <summary>The enabled camera of an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera cam in Host.Cameras())
                {
                    if (cam.enabled && cam.gameObject.activeInHierarchy && cam.gameObject.tag == "MainCamera")
                    {
                        return cam;
                    }
                }
                return null;
            }
        }

        /// <summary>Half the view's width and height at distance 1 (perspective) or in world units (orthographic).</summary>
        Vector2 HalfSize()
        {
            float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 c = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            Vector2 h = HalfSize();
            float k = orthographic ? 1f : c.z;
            return new Vector3(c.x / (k * h.x) * 0.5f + 0.5f, c.y / (k * h.y) * 0.5f + 0.5f, c.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            Vector2 h = HalfSize();
            float k = orthographic ? 1f : v.z;
            Vector3 c = new Vector3((v.x - 0.5f) * 2f * h.x * k, (v.y - 0.5f) * 2f * h.y * k, v.z);
            return transform.position + transform.rotation * c;
        }
    }

    /// <summary>
    /// A set of layers as bits; layer names come from the project's layer settings.
    /// </summary>
    public struct LayerMask
    {
        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        static string[] names;

        /// <summary>The project's layer settings file ("index name" lines); the host sets it.</summary>
        public static string SettingsFile;
        int mask;

        public int value
        {
            get { return mask; }
            set { mask = value; }
        }

        public static implicit operator int(LayerMask m)
        {
            return m.mask;
        }

        public static implicit operator LayerMask(int i)
        {
            return new LayerMask { mask = i };
        }

        static string[] Names()
        {
            if (names == null)
            {
                names = new string[32];
                builtIn.CopyTo(names, 0);
                if (SettingsFile != null)
                {
                    foreach (string line in File.ReadAllLines(SettingsFile))
                    {
                        string[] p = line.Trim().Split(' ', 2);
                        if (p.Length == 2 && int.TryParse(p[0], out int i))
                        {
                            names[i] = p[1];
                        }
                    }
                }
            }
            return names;
        }

        public static int NameToLayer(string n)
        {
            return n == "" ? -1 : System.Array.IndexOf(Names(), n);
        }
    }

    public enum LightType
    {
        Spot,
        Directional,
        Point
    }

    public enum LightShadows
    {
        None,
        Hard,
        Soft
    }

    /// <summary>
    /// A light: it keeps what is set on it.
    /// </summary>
    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f;
        public LightShadows shadows;
        public int cullingMask = -1;
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }
}
