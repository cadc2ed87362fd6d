using System;
using System.IO;

/// <summary>
/// The start: builds the game's scenes and prefabs, opens the menu (scene 0) and plays typed commands
/// from standard input, one a line, until "quit" or the end of input.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string prefs = Environment.GetEnvironmentVariable("GAME_PLAYERPREFS") ??
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "granny-toddlers", "playerprefs.json");
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(prefs)));
        GameHost.Start(prefs);
        string line;
        while (!GameHost.HasQuit && (line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "" || line.TrimStart().StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line.Trim());
            GameHost.Execute(line);
        }
        GameHost.Stop();
        return 0;
    }
}
