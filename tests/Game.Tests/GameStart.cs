using System;
using System.IO;
using UniLua;
using UnityEngine;
using Xunit;

// Starts the program once per test process as the Player does: a working copy of Data/, the start scene, frames;
// the update server stand-in (TestServer) answers its start.
public static class GameStart
{
    /// <summary>
    /// Tests may reach Lua at the same time, and the start has to run only once.
    /// </summary>
    static readonly object ms_Lock = new object();
    public static string DataDir { get; private set; }

    public static ILuaState Lua
    {
        get
        {
            lock (ms_Lock)
            {
                if (DataDir == null)
                {
                    // One directory per test process, so that processes running side by side do
                    // not share data.
                    DataDir = Path.Combine(Path.GetTempPath(), "GameTests" + Environment.ProcessId, "Data");
                    // Removes what an earlier process with the same id left behind.
                    if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
                    Program.CopyDir(Path.Combine(Program.FindRepo(), "Data"), DataDir);
                    TestServer.Start(DataDir);
                    StartScene.UsePaths(DataDir);
                    StartScene.Build();
                    // The start is finished only once LibCore has inited, within 30 seconds.
                    Assert.True(RunUntil(() => LibCore.Inited));
                }
            }
            return LibCore.GetLuaContex().Lua;
        }
    }

    // a fresh copy of Data/ for a Player process of its own, answered by this run's update server
    public static string PlayerData(string name)
    {
        // Makes sure the start has run, so that DataDir is set.
        Lua.GetTop();
        string data = Path.Combine(Path.GetDirectoryName(DataDir), name);
        if (Directory.Exists(data)) Directory.Delete(data, true);
        Program.CopyDir(Path.Combine(Program.FindRepo(), "Data"), data);
        // This run's url_define, so the Player asks this run's update server.
        File.Copy(DataDir + "/Resources/Start/url_define.txt", data + "/Resources/Start/url_define.txt", true);
        Directory.CreateDirectory(data + "/Persistent");
        return data;
    }

    // a Player run on that data, the snippet run at its start (s2.dofile); what it printed
    public static string RunPlayer(string data, string snippet)
    {
        File.WriteAllText(data + "/StreamingAssets/snippet.lua", snippet);
        // Appended to keep the entries already in the file. It makes the Player run the snippet at
        // its start.
        File.AppendAllText(data + "/Persistent/PlayerPrefs.txt", "s\ts2.dofile\tsnippet.lua\n");
        System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        foreach (string a in new[] { typeof(Program).Assembly.Location, "--data", data, "--frames", "20000" }) start.ArgumentList.Add(a);
        using (System.Diagnostics.Process player = System.Diagnostics.Process.Start(start))
        {
            // Output is read to the end before waiting. A full pipe would otherwise block the
            // Player and the wait would never end.
            string output = player.StandardOutput.ReadToEnd();
            player.WaitForExit();
            return output;
        }
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++) EngineHost.Step();
    }

    // frames until done, within a time limit: downloads and file reads run in the background in real time
    public static bool RunUntil(Func<bool> done, double seconds = 30)
    {
        // The limit is wall-clock time, not a count of frames.
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!done() && DateTime.Now < end)
        {
            EngineHost.Step();
            System.Threading.Thread.Sleep(1);
        }
        // Checked once more after the limit, so a finish on the last frame still counts.
        return done();
    }

    // runs a Lua chunk; a Lua error fails the test
    public static void Do(string chunk)
    {
        ILuaState lua = Lua;
        int top = lua.GetTop();
        if (lua.L_DoString(chunk) != ThreadStatus.LUA_OK)
        {
            string error = lua.ToString(-1);
            // The message is read first, then the stack is restored before the test fails.
            lua.SetTop(top);
            Assert.Fail(error);
        }
    }

    public static bool LuaTrue(string expr)
    {
        return Eval(expr) == "true";
    }

    // the texts logged while `run` runs (of one type only, if given)
    public static System.Collections.Generic.List<string> Logged(Action run, LogType? only = null)
    {
        var logs = new System.Collections.Generic.List<string>();
        Application.LogCallback log = (text, stack, type) => { if (only == null || type == only) logs.Add(text); };
        Application.logMessageReceived += log;
        try { run(); }
        finally { Application.logMessageReceived -= log; }
        return logs;
    }

    // the transform of the LuaObject a Lua global holds
    public static Transform LuaTransform(string global)
    {
        Lua.GetGlobal(global);
        LuaObject o = LuaObject.GetLuaObject(Lua, -1);
        Lua.Pop(1);
        return o.transform;
    }

    // the value of a Lua expression as a string
    public static string Eval(string expr)
    {
        ILuaState lua = Lua;
        // tostring turns nil and booleans into "nil" and "true". An error in expr fails the test
        // through Do.
        Do("__eval = tostring(" + expr + ")");
        lua.GetGlobal("__eval");
        string s = lua.ToString(-1);
        lua.Pop(1);
        return s;
    }
}
