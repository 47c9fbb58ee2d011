using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the example does and runs typed commands; Show's lines come back by name.
/// </summary>
public class Run
{
    /// <summary>The example's taps on the buttons at 16:9 (README).</summary>
    public const string Play = "tap 0.664 0.443", Info = "tap 0.737 0.191", InfoBack = "tap 0.796 0.833", Rate = "tap 0.543 0.191";
    public const string Next = "tap 0.93 0.876", Home = "tap 0.81 0.876", Repeat = "tap 0.07 0.876", Left = "tap 0.07 0.5", Right = "tap 0.93 0.5", Go = "tap 0.5 0.5";

    public readonly StringWriter Output = new StringWriter();
    public readonly Session Session;
    public readonly string Prefs;

    /// <summary>Starts the game; beforeStart sets what the engine's scene would have set before Main starts.</summary>
    public Run(string prefs = null, RuntimePlatform platform = RuntimePlatform.LinuxPlayer, Action beforeStart = null)
    {
        Prefs = prefs ?? NewPrefs();
        Session = new Session(Output, 1280, 720, platform, Prefs);
        beforeStart?.Invoke();
        Session.Start();
    }

    /// <summary>A prefs file path of its own in the temporary folder.</summary>
    public static string NewPrefs()
    {
        return Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".txt");
    }

    public static float F(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    public Run Do(params string[] commands)
    {
        foreach (string c in commands)
        {
            Session.Execute(c);
        }
        return this;
    }

    /// <summary>From the title screen through the menus into the race on the current track, then the given seconds.</summary>
    public Run ToRace(float seconds = 4f)
    {
        Do(Play, Next, Next, Next, Go, "wait " + seconds.ToString(CultureInfo.InvariantCulture));
        Assert.Equal("Race", Show("screen"));
        return this;
    }

    /// <summary>Runs show and returns its lines by name.</summary>
    public Dictionary<string, string> Show()
    {
        Output.GetStringBuilder().Clear();
        Session.Execute("show");
        Dictionary<string, string> lines = new Dictionary<string, string>();
        foreach (string line in Output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries))
        {
            int i = line.IndexOf(": ");
            lines[line.Substring(0, i)] = line.Substring(i + 2).TrimEnd('\r');
        }
        return lines;
    }

    /// <summary>Runs show and returns the value of the named line.</summary>
    public string Show(string name)
    {
        return Show()[name];
    }
}
