using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the example does and runs typed commands; Show's lines come back by name.
/// </summary>
public class Run
{
    public readonly StringWriter Output = new StringWriter();
    public readonly Session Session;
    public readonly string Prefs;

    /// <summary>Starts the game; beforeStart sets what the engine's scene would have set before Main starts.</summary>
    public Run(string prefs = null, RuntimePlatform platform = RuntimePlatform.LinuxPlayer, Action beforeStart = null)
    {
        Prefs = prefs ?? Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".txt");
        Session = new Session(Output, 1280, 720, platform, Prefs);
        beforeStart?.Invoke();
        Session.Start();
    }

    public Run Do(params string[] commands)
    {
        foreach (string c in commands)
        {
            Session.Execute(c);
        }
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
