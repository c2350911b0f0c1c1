// The host example: does Unity's part and no more. It gives the engine stand-in its paths and platform,
// builds the start scene's objects in code (what the scene would hold) and runs frames until the game quits.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    static int Main(string[] args)
    {
        string data = null;
        int frames = 100000;
        bool fresh = false;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else if (args[i] == "--frames" && i + 1 < args.Length) frames = int.Parse(args[++i]);
            else if (args[i] == "--fresh") fresh = true;
            else { Console.WriteLine("usage: Player [--data DIR] [--frames N] [--fresh]"); return 2; }
        }
        if (data == null)
        {
            // the shipped Data/ stays as it is: the game writes installs and updates into a working copy
            string repo = FindRepo();
            data = Path.Combine(repo, ".run", "Data");
            if (fresh && Directory.Exists(Path.Combine(repo, ".run"))) Directory.Delete(Path.Combine(repo, ".run"), true);
            if (!Directory.Exists(data)) CopyDir(Path.Combine(repo, "Data"), data);
        }
        StartScene.UsePaths(Path.GetFullPath(data));
        StartScene.Build();
        int ran = EngineHost.Run(frames);
        Console.WriteLine("Player: " + ran + " frames" + (EngineHost.QuitRequested ? ", quit" : ", frame cap reached"));
        EngineHost.Reset();
        return 0;
    }

    public static string FindRepo()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Game.sln"))) dir = dir.Parent;
        if (dir == null) throw new DirectoryNotFoundException("Game.sln not found above " + AppContext.BaseDirectory);
        return dir.FullName;
    }

    public static void CopyDir(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
        foreach (var d in Directory.GetDirectories(from)) CopyDir(d, Path.Combine(to, Path.GetFileName(d)));
    }
}
