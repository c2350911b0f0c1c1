// The host example: does Unity's part and no more. It gives the engine stand-in its paths and platform,
// builds the start scene's objects in code (what the scene would hold) and runs frames until the game quits.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Program
{
    static int Main(string[] args)
    {
        string data = null;
        int frames = 100000;
        bool fresh = false;
        // Scripted input as pairs: a frame offset counted from the Lua start, and the action
        // applied before that frame's step.
        List<KeyValuePair<int, Action>> input = new List<KeyValuePair<int, Action>>();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else if (args[i] == "--frames" && i + 1 < args.Length) frames = int.Parse(args[++i]);
            else if (args[i] == "--fresh") fresh = true;
            else if (args[i] == "--input" && i + 1 < args.Length)
            {
                foreach (string line in File.ReadAllLines(args[++i]))
                {
                    Action apply;
                    int n;
                    // A null separator array splits on any whitespace, and dropping empty entries
                    // keeps repeated spaces from making empty words.
                    string[] w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (w.Length == 0 || w[0].StartsWith("#")) continue;
                    // Any unreadable line stops the program with exit code 2 before a frame runs.
                    // Offset 0 is refused, so the earliest action comes before the first frame
                    // after the Lua start frame.
                    if (w.Length < 2 || !int.TryParse(w[0], out n) || n < 1 || (apply = InputLine(line.Trim(), w)) == null)
                    {
                        Console.WriteLine("Player --input: can't read the line \"" + line + "\"" + InputUsage);
                        return 2;
                    }
                    input.Add(new KeyValuePair<int, Action>(n, apply));
                }
            }
            else { Console.WriteLine("usage: Player [--data DIR] [--frames N] [--fresh] [--input FILE]" + InputUsage); return 2; }
        }
        if (data == null)
        {
            // the shipped Data/ stays as it is: the game writes installs and updates into a working copy
            string repo = FindRepo();
            data = Path.Combine(repo, ".run", "Data");
            // --fresh deletes the whole .run folder so the working copy is copied again from Data.
            // It has no effect when --data is given.
            if (fresh && Directory.Exists(Path.Combine(repo, ".run"))) Directory.Delete(Path.Combine(repo, ".run"), true);
            // Copied only when missing, so installs and updates written by earlier runs are kept.
            if (!Directory.Exists(data)) CopyDir(Path.Combine(repo, "Data"), data);
        }
        StartScene.UsePaths(Path.GetFullPath(data));
        StartScene.Build();
        // input lines count frames from the one on which the game's Lua came up
        int ran = 0, luaFrame = -1;
        while (ran < frames && !EngineHost.QuitRequested)
        {
            if (luaFrame >= 0) foreach (var line in input) if (luaFrame + line.Key == ran) line.Value();
            EngineHost.Step();
            ran++;
            // luaFrame is the index of the frame during which LibCore.Inited became true. If it
            // turns true in the step that takes ran from 40 to 41, luaFrame is 40, and a line with
            // N = 3 runs before frame 43.
            if (luaFrame < 0 && LibCore.Inited) luaFrame = ran - 1;
        }
        bool quit = EngineHost.QuitRequested;
        EngineHost.Reset();
        Console.WriteLine("Player: " + ran + " frames" + (quit ? ", quit" : ", frame cap reached"));
        // Returns 0 both on quit and at the frame cap; only bad arguments or bad input lines give
        // 2.
        return 0;
    }

    const string InputUsage = "\n--input FILE: lines \"N what args\", applied before the Nth frame after the one on which Lua came up (N >= 1):"
        + "\n  N mouse X Y down|up\n  N touch [ID X Y Began|Moved|Stationary|Ended|Canceled ...]\n  N key NAME down|up\n  N text STRING\n  N press LABEL";

    // one line of the input file as the stand-in's setter it calls; null if it can't be read
    static Action InputLine(string line, string[] w)
    {
        float x, y;
        KeyCode key;
        // For text and press, rest is everything after the command word with its inner spaces
        // kept, so "12 text hello world" gives "hello world".
        string rest = line.Substring(line.IndexOf(w[1]) + w[1].Length).Trim();
        switch (w[1])
        {
            case "mouse":
                if (w.Length != 5 || !float.TryParse(w[2], out x) || !float.TryParse(w[3], out y) || (w[4] != "down" && w[4] != "up")) return null;
                return () => Input.SetMouse(new Vector3(x, y, 0), w[4] == "down");
            case "touch":
                // Touches come in groups of four words (ID, X, Y, phase), so a line with no groups
                // is accepted and sets an empty touch list.
                if ((w.Length - 2) % 4 != 0) return null;
                Touch[] touches = new Touch[(w.Length - 2) / 4];
                for (int i = 0; i < touches.Length; i++)
                {
                    int id;
                    TouchPhase phase;
                    if (!int.TryParse(w[2 + 4 * i], out id) || !float.TryParse(w[3 + 4 * i], out x) || !float.TryParse(w[4 + 4 * i], out y)
                        || !Enum.TryParse(w[5 + 4 * i], true, out phase)) return null;
                    touches[i] = new Touch { fingerId = id, position = new Vector2(x, y), rawPosition = new Vector2(x, y), phase = phase };
                }
                return () => Input.SetTouches(touches);
            case "key":
                // Key names parse against KeyCode without regard to case.
                if (w.Length != 4 || !Enum.TryParse(w[2], true, out key) || (w[3] != "down" && w[3] != "up")) return null;
                // a key pressed is also the KeyDown event of the next OnGUI pass
                return () => { Input.SetKey(key, w[3] == "down"); if (w[3] == "down") Event.Enqueue(new Event { type = EventType.KeyDown, keyCode = key }); };
            case "text":
                // The two-character escapes \n and \b in the file become a newline and a
                // backspace.
                return () => Input.SetInputString(rest.Replace("\\n", "\n").Replace("\\b", "\b"));
            case "press":
                // A press needs a label. The cast gives the conditional one type to choose between
                // null and the lambda.
                return rest.Length == 0 ? null : (Action)(() => GUI.PressNext(rest));
        }
        return null;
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
        // File.Copy without overwrite throws if the target file already exists. Subfolders are
        // copied by recursion, so the whole tree is copied.
        foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
        foreach (var d in Directory.GetDirectories(from)) CopyDir(d, Path.Combine(to, Path.GetFileName(d)));
    }
}
