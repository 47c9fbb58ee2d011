using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Does the engine's part for the game: sets up the host, creates the scene's camera with Main,
/// runs frames and turns typed commands into the devices the game reads.
/// </summary>
public class Session
{
    public const float FrameTime = 1f / 30f;
    readonly TextWriter output;
    static Dictionary<FieldInfo, object> initial;

    /// <summary>
    /// Loads the program: the host's settings and fresh game state.
    /// </summary>
    public Session(TextWriter output, int width = 1280, int height = 720, RuntimePlatform platform = RuntimePlatform.LinuxPlayer, string prefs = "playerprefs.txt", string resources = null)
    {
        this.output = output;
        string src = resources ?? FindSource();
        Screen.width = width;
        Screen.height = height;
        Application.platform = platform;
        Application.dataPath = Path.GetDirectoryName(Path.GetFullPath(prefs));
        PlayerPrefs.FilePath = prefs;
        UnityEngine.Resources.Root = Path.Combine(src, "Resources");
        LayerMask.SettingsFile = Path.Combine(src, "ProjectSettings", "Layers.txt");
        Time.frameTime = FrameTime;
        Time.fixedDeltaTime = 0.02f;
        Time.time = 0f;
        Host.Clear();
        Input.Touches.Clear();
        Input.Axes.Clear();
        Input.KeysDown.Clear();
        ResetGameState();
    }

    /// <summary>
    /// Creates the scene's one object, the camera with Main, and runs the first frame (Main's Start).
    /// </summary>
    public void Start()
    {
        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<Main>();
        Frame();
    }

    /// <summary>The game's src folder, found upwards from the working folder or the program's.</summary>
    static string FindSource()
    {
        foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
        {
            for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
            {
                string s = Path.Combine(d.FullName, "src");
                if (Directory.Exists(Path.Combine(s, "Resources")))
                {
                    return s;
                }
            }
        }
        throw new DirectoryNotFoundException("src/Resources");
    }

    /// <summary>
    /// As a new process would have it: every static field of the game back to the value it had before the first start
    /// (the runtime cannot run a type's initializer twice, so the first start keeps copies).
    /// </summary>
    static void ResetGameState()
    {
        if (initial == null)
        {
            initial = new Dictionary<FieldInfo, object>();
            foreach (FieldInfo f in GameStatics())
            {
                initial[f] = Copy(f.GetValue(null));
            }
            return;
        }
        foreach (KeyValuePair<FieldInfo, object> kv in initial)
        {
            kv.Key.SetValue(null, Copy(kv.Value));
        }
    }

    /// <summary>The game's static fields that hold state (constants left out).</summary>
    static IEnumerable<FieldInfo> GameStatics()
    {
        foreach (Type t in typeof(Main).Assembly.GetTypes())
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!f.IsLiteral && !t.IsGenericTypeDefinition)
                {
                    yield return f;
                }
            }
        }
    }

    static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>A copy that shares no list, array or plain object with the value.</summary>
    static object Copy(object v)
    {
        if (v == null || v is string || v.GetType().IsValueType || v is UnityEngine.Object)
        {
            return v;
        }
        if (v is Array a)
        {
            Array c = (Array)a.Clone();
            for (int i = 0; i < c.Length; i++)
            {
                c.SetValue(Copy(c.GetValue(i)), i);
            }
            return c;
        }
        if (v is IList list)
        {
            IList c = (IList)Activator.CreateInstance(v.GetType());
            foreach (object e in list)
            {
                c.Add(Copy(e));
            }
            return c;
        }
        return memberwiseClone.Invoke(v, null);
    }

    public bool Quit
    {
        get { return Host.QuitRequested; }
    }

    void Frame()
    {
        Host.Frame();
        Input.KeysDown.Clear();
    }

    /// <summary>The frames that S seconds of game time take.</summary>
    static int Frames(float seconds)
    {
        return Mathf.CeilToInt(seconds / FrameTime - 0.001f);
    }

    void Wait(float seconds)
    {
        for (int i = 0; i < Frames(seconds) && !Quit; i++)
        {
            Frame();
        }
    }

    /// <summary>Touches at the viewport points p, one finger each in order: they begin together, stay for the given frames, and end together.</summary>
    void Touch(int stillFrames, params Vector2[] p)
    {
        foreach (Vector2 v in p)
        {
            Input.Touches.Add(new Touch { position = new Vector2(v.x * Screen.width, v.y * Screen.height), phase = TouchPhase.Began });
        }
        Frame();
        for (int i = 0; i < stillFrames && !Quit; i++)
        {
            SetTouchPhase(TouchPhase.Stationary);
            Frame();
        }
        SetTouchPhase(TouchPhase.Ended);
        Frame();
        Input.Touches.Clear();
    }

    static void SetTouchPhase(TouchPhase phase)
    {
        for (int i = 0; i < Input.Touches.Count; i++)
        {
            Touch t = Input.Touches[i];
            t.phase = phase;
            Input.Touches[i] = t;
        }
    }

    static float F(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    /// <summary>Runs one typed command.</summary>
    public void Execute(string line)
    {
        string[] a = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0 || a[0].StartsWith("#"))
        {
            return;
        }
        switch (a[0])
        {
            case "tap":
                Touch(0, new Vector2(F(a[1]), F(a[2])));
                break;
            case "hold":
                Vector2 first = new Vector2(F(a[1]), F(a[2]));
                Touch(Frames(F(a[3])), a.Length > 5 ? new[] { first, new Vector2(F(a[4]), F(a[5])) } : new[] { first });
                break;
            case "axis":
                Input.Axes[a[1]] = F(a[2]);
                break;
            case "key":
                Input.KeysDown.Add((KeyCode)Enum.Parse(typeof(KeyCode), a[1]));
                Frame();
                break;
            case "wait":
                Wait(F(a[1]));
                break;
            case "hit":
                Hit(new Vector3(F(a[1]), F(a[2]), F(a[3])));
                break;
            case "show":
                Show();
                break;
            default:
                output.WriteLine("unknown command: " + a[0]);
                break;
        }
    }

    /// <summary>The engine's report of a contact at the front of the player's body, then one frame.</summary>
    void Hit(Vector3 velocity)
    {
        Main.CarClass car = Main.Car[0];
        Bounds b = car.CarBody.GetComponent<MeshFilter>().sharedMesh.bounds;
        Vector3 front = car.CarBody.TransformPoint(b.center + new Vector3(0f, 0f, b.extents.z));
        Collision c = new Collision { relativeVelocity = velocity, contacts = new[] { new ContactPoint { point = front } } };
        Host.Collide(car.cTransform.gameObject, c, false);
        Frame();
    }

    static string V(Vector3 v)
    {
        return string.Format(CultureInfo.InvariantCulture, "{0:0.00} {1:0.00} {2:0.00}", v.x, v.y, v.z);
    }

    /// <summary>The interface objects that are active: those that the game's static fields hold on the Interface layer.</summary>
    static List<string> ActiveInterface()
    {
        int layer = LayerMask.NameToLayer("Interface");
        List<string> names = new List<string>();
        List<object> found = GameStatics().Select(f => f.GetValue(null)).ToList();
        for (int i = 0; i < found.Count; i++)
        {
            object o = found[i];
            if (o is IEnumerable list && !(o is string) && !(o is Transform))
            {
                foreach (object e in list)
                {
                    if (e is Main.TextPlane || e is TouchControl.TouchButtonClass)
                    {
                        found.Add(e);
                    }
                }
            }
            Transform tr = o is Main.TextPlane tp ? tp.tPlane : o is TouchControl.TouchButtonClass tb ? tb.bTransform : o as Transform;
            if (tr != null && OnLayer(tr, layer) && tr.gameObject.activeInHierarchy && tr.renderer != null && !names.Contains(tr.name))
            {
                names.Add(tr.name);
            }
        }
        return names;
    }

    static bool OnLayer(Transform t, int layer)
    {
        return t != null && (t.gameObject.layer == layer || OnLayer(t.parent, layer));
    }

    /// <summary>Prints what the screen shows, one "name: value" a line.</summary>
    public void Show()
    {
        Main.CarClass car = Main.Car.Count > 0 ? Main.Car[0] : null;
        output.WriteLine("screen: " + Main.CurrentScreen);
        output.WriteLine("active: " + string.Join(", ", ActiveInterface()));
        output.WriteLine("track: " + (Main.Seed + 1));
        output.WriteLine("level: " + (Main.Level + 1));
        output.WriteLine("car colour: " + Main.Car0MaterialNumber);
        output.WriteLine("place: " + Main.PlaceNumber);
        output.WriteLine("race time: " + Main.CarPassedSeconds.ToString("0.00", CultureInfo.InvariantCulture));
        output.WriteLine("first for: " + Main.Car0TimerOfBeingFirst.ToString("0.00", CultureInfo.InvariantCulture));
        output.WriteLine("opponents: " + Main.Car.Skip(1).Count(c => c.cTransform != null && c.cTransform.gameObject.activeInHierarchy));
        output.WriteLine("instructions: " + string.Join(" | ", Main.InstructionLine));
        output.WriteLine("finish: " + string.Join(" | ", Main.FinishTextLine));
        if (car != null && car.cTransform != null)
        {
            output.WriteLine("car: " + V(car.cTransform.position) + " speed " + car.cRigidbody.velocity.magnitude.ToString("0.00", CultureInfo.InvariantCulture));
            string next = car.CarNextCheckPointTransform != null ? V(car.CarNextCheckPointTransform.position) : "none";
            output.WriteLine("checkpoint: " + car.CarNextCheckPoint + " at " + next + " passed " + car.CarPassedCheckPointsCount);
            output.WriteLine("car body: " + V(car.CarBody.GetComponent<MeshFilter>().sharedMesh.bounds.size));
        }
        output.WriteLine("best time: " + Main.PlayerTime[Main.Seed].ToString(CultureInfo.InvariantCulture));
        output.WriteLine("host: " + string.Join(", ", Host.Requests));
        Host.Requests.Clear();
    }
}
