// Stand-in for the UnityEngine engine API: sound sources, clips and the listener (no sound is played).
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// A sound clip: its name and length.
    /// </summary>
    public class AudioClip : Object
    {
        public int samples;
        public int channels;
        public int frequency;

        internal AudioClip(string name, int samples, int channels, int frequency)
        {
            this.name = name;
            this.samples = samples;
            this.channels = channels;
            this.frequency = frequency;
        }

        public float length
        {
            get { return frequency > 0 ? (float)samples / frequency : 0f; }
        }
    }

    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear,
        Custom
    }

    /// <summary>
    /// Keeps its clip and settings and whether it plays; each Play is recorded for the host as "sound CLIP".
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public float time;
        public bool playOnAwake = true;
        public AudioRolloffMode rolloffMode;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public float dopplerLevel = 1f;
        bool playing;

        /// <summary>
        /// Stays true after Play until Pause or Stop, as nothing here advances time; in Unity a
        /// clip that does not loop stops at its end, and isPlaying then turns false.
        /// </summary>
        public bool isPlaying
        {
            get { return playing; }
        }

        public void Play()
        {
            playing = true;
            Host.Requests.Add("sound " + (clip != null ? clip.name : "none"));
        }

        public void Pause()
        {
            playing = false;
        }

        public void Stop()
        {
            playing = false;
            time = 0f;
        }
    }

    public class AudioListener : Behaviour
    {
    }

    /// <summary>
    /// Player preferences kept in a plain file (key, a tab and the value a line), whose path the host sets.
    /// </summary>
    public static class PlayerPrefs
    {
        public static string FilePath = "playerprefs.txt";
        static Dictionary<string, string> values;
        static string loadedFrom;

        static Dictionary<string, string> Values()
        {
            if (values == null || loadedFrom != FilePath)
            {
                values = new Dictionary<string, string>();
                loadedFrom = FilePath;
                if (File.Exists(FilePath))
                {
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        string[] p = line.Split('\t', 2);
                        if (p.Length == 2)
                        {
                            values[p[0]] = p[1];
                        }
                    }
                }
            }
            return values;
        }

        static void Set(string key, string v)
        {
            Values()[key] = v;
            // Every set rewrites the whole file at once, while Unity keeps changes in memory and
            // writes them to disk on Save or when the application quits.
            Save();
        }

        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> kv in Values())
            {
                lines.Add(kv.Key + "\t" + kv.Value);
            }
            File.WriteAllLines(FilePath, lines);
        }

        public static bool HasKey(string key)
        {
            return Values().ContainsKey(key);
        }

        public static void SetInt(string key, int v)
        {
            Set(key, v.ToString(CultureInfo.InvariantCulture));
        }

        public static int GetInt(string key, int fallback = 0)
        {
            return Values().TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : fallback;
        }

        public static void SetString(string key, string v)
        {
            Set(key, v);
        }

        public static string GetString(string key, string fallback = "")
        {
            return Values().TryGetValue(key, out string v) ? v : fallback;
        }
    }
}
