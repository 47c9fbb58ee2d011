using System;
using UnityEngine;

/// <summary>
/// Starts the game on the engine's stand-in and feeds it typed commands from standard input:
/// dotnet run --project example -- [--screen WxH] [--platform Android] [--prefs FILE] &lt; commands.txt
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        int width = 1280, height = 720;
        RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        string prefs = "playerprefs.txt";
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--screen")
            {
                string[] wh = args[i + 1].Split('x');
                width = int.Parse(wh[0]);
                height = int.Parse(wh[1]);
            }
            else if (args[i] == "--platform")
            {
                platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[i + 1]);
            }
            else if (args[i] == "--prefs")
            {
                prefs = args[i + 1];
            }
            else
            {
                Console.Error.WriteLine("usage: [--screen WxH] [--platform Android] [--prefs FILE] < commands");
                return 2;
            }
        }
        Session s = new Session(Console.Out, width, height, platform, prefs);
        s.Start();
        string line;
        while (!s.Quit && (line = Console.ReadLine()) != null)
        {
            s.Execute(line);
        }
        return 0;
    }
}
