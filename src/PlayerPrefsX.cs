using System.Globalization;
using UnityEngine;

/// <summary>
/// Keeps a float array in PlayerPrefs under the key itself, as one string of round-trip values.
/// </summary>
public class PlayerPrefsX
{
    /// <summary>
    /// Stores the array; every value, infinity included, comes back as it was.
    /// </summary>
    public static void SetFloatArray(string key, float[] values)
    {
        string[] s = new string[values.Length];
        for (int i = 0; i < values.Length; i++)
        {
            s[i] = values[i].ToString("R", CultureInfo.InvariantCulture);
        }
        PlayerPrefs.SetString(key, string.Join(" ", s));
    }

    /// <summary>
    /// Returns the stored array, or an empty one where the key holds none.
    /// </summary>
    public static float[] GetFloatArray(string key)
    {
        string v = PlayerPrefs.GetString(key);
        if (v == "")
        {
            return new float[0];
        }
        string[] s = v.Split(' ');
        float[] values = new float[s.Length];
        for (int i = 0; i < s.Length; i++)
        {
            values[i] = float.Parse(s[i], CultureInfo.InvariantCulture);
        }
        return values;
    }
}
