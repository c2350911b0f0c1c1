/*
 * The startup and update flow runs against a local update server. TestServer copies the served
 * folder, rewrites its URLs for a free port and records each request. StartFlowTests start the
 * game scene again and watch the version check, upgrade, error note, downloads and Lua start API.
 * StartAgain and Started work as a pair: one marks a pending start with a PlayerPrefs key and
 * rebuilds the scene, and the other waits for that key to go. TakeRequests is called before a step
 * to drop older requests, so the next call returns only what that step asked for.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

// The update server stand-in for the test run: on a free port, serving a copy of data/update_server whose URLs name
// that port; the game data's url_define points at it.
public static class TestServer
{
    public static UpdateServer Server { get; private set; }
    public static string Folder { get; private set; }

    public static void Start(string dataDir)
    {
        // Binding port 0 lets the OS choose a free loopback port; the listener is stopped again so
        // UpdateServer can bind the same port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // The served copy sits beside the data folder, and any copy from an earlier run is deleted
        // first so stale edits do not carry over.
        Folder = Path.GetFullPath(Path.Combine(dataDir, "..", "update_server"));
        if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
        Program.CopyDir(Path.Combine(Program.FindRepo(), "tests/Game.Tests/data/update_server"), Folder);
        // Zip files are left out of the port rewrite, because reading and writing them as text
        // would alter their bytes.
        var texts = Directory.GetFiles(Folder, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".zip"));
        // url_define.txt is rewritten too, so the game asks the same port the server listens on.
        foreach (string f in texts.Append(Path.Combine(dataDir, "Resources/Start/url_define.txt")))
            File.WriteAllText(f, File.ReadAllText(f).Replace("127.0.0.1:8765", "127.0.0.1:" + port));
        Server = new UpdateServer(Folder, port);
    }

    public static string[] TakeRequests()
    {
        // The list itself is locked while it is copied and cleared in one step; each call returns
        // the requests made since the previous call.
        lock (Server.Requests)
        {
            string[] r = Server.Requests.ToArray();
            Server.Requests.Clear();
            return r;
        }
    }
}

public class StartFlowTests
{
    /// <summary>
    /// Paths are formed by appending directly to this root, as in Root + "Version.txt".
    /// </summary>
    static string Root { get { return PluginTool.Instance.RootPath; } }

    // the boot class starts anew on a new start scene; the start is through when LibCore.AutoDoFile, at its end, has
    // taken the s2.dofile key
    static void StartAgain()
    {
        // The key is set before the rebuild, so Started reports false until the new start has run
        // to its end.
        PlayerPrefs.SetString("s2.dofile", ";");
        // DestroyImmediate removes the old game_main at once, so the rebuilt scene is the only one
        // GameObject.Find sees.
        UnityEngine.Object.DestroyImmediate(GameObject.Find("game_main"));
        StartScene.Build();
    }

    static bool Started()
    {
        return !PlayerPrefs.HasKey("s2.dofile");
    }

    static string Text(GameObject root, string path)
    {
        // Reads the UILabel text of the child at path, for instance "grid/btn_ok/lb" under the
        // note.
        return root.transform.Find(path).GetComponent<UILabel>().text;
    }

    [Fact]
    public void FirstStartInstallsAndUpgradesThenASecondStartHasNothingToDo()
    {
        // Loads start.version into the Lua global version so its returned value can be read.
        GameStart.Do("version = require('start.version')");
        string pack = Root + "LKFile/Script/data.lk";
        // the installed script (A) went into the pack, then the upgrade's (B) after it; B is the one require finds
        Assert.Contains("return \"1.0.0.0\"", File.ReadAllText(pack));
        Assert.Equal("1.0.0.1", GameStart.Eval("version"));
        Assert.Equal("1.0.0.1", File.ReadAllText(Root + "Version.txt"));
        Assert.False(Directory.Exists(Root + "LKUpdate"));
        // The second line of game_config.txt holds the served notice, showing the file was
        // fetched.
        Assert.Equal("LoginNotice=Welcome to the test server", File.ReadAllLines(Root + "game_config.txt")[1]);

        // Requests of the first start are dropped so only those of the second start are checked.
        TestServer.TakeRequests();
        long packSize = new FileInfo(pack).Length;
        StartAgain();
        Assert.True(GameStart.RunUntil(Started));

        // Duplicates are removed and the rest sorted ordinally, so repeated or reordered requests
        // do not change the comparison.
        string[] asked = TestServer.TakeRequests().Distinct().OrderBy(r => r, StringComparer.Ordinal).ToArray();
        // Only the listing and config files are asked for; no upgrade list or zip is fetched when
        // the version is already current.
        Assert.Equal(new[] { "GET /anoucement.xml", "GET /game_config.txt", "GET /game_def.xml", "GET /server_list.xml",
            "GET /share_info.xml", "GET /win/up_version.txt" }, asked);
        // An unchanged pack size shows nothing was appended on the second start.
        Assert.Equal(packSize, new FileInfo(pack).Length);
        Assert.Equal("1.0.0.1", GameStart.Eval("LuaStartManager:GetAppVersion()"));
    }

    [Fact]
    public void MissingVersionOnTheServerBringsTheNoteWhoseButtonsRun()
    {
        Assert.NotNull(GameStart.Lua);
        string upVersion = Path.Combine(TestServer.Folder, "win/up_version.txt");
        string served = File.ReadAllText(upVersion);
        File.WriteAllText(upVersion, "cur_version=1.0.0.2\nmin_version=1.0.0.0\nversion_list=1.0.0.2-1@1.0.0.1-0.5@1.0.0.0-0\n");
        bool quitAsked = false;
        // Returning false from wantsToQuit cancels the quit, so pressing Quit only sets quitAsked
        // instead of ending the test process.
        Func<bool> stay = () => { quitAsked = true; return false; };
        GameObject note = null;
        try
        {
            StartAgain();
            Assert.True(GameStart.RunUntil(() => (note = GameObject.Find("start_note")) != null));
            Assert.Equal("The update failed: the server could not be reached. Try again?", Text(note, "txt"));
            Assert.Equal("OK", Text(note, "grid/btn_ok/lb"));
            Assert.Equal("Quit", Text(note, "grid/btn_no/lb"));
            // The requests made so far are dropped so the retry's requests can be checked alone.
            TestServer.TakeRequests();

            note.transform.Find("grid/btn_ok").SendMessage("OnClick");
            Assert.False(note.activeSelf);
            Assert.True(GameStart.RunUntil(() => note.activeSelf));
            Assert.Contains("GET /win/1.0.0.2/upgrade_list.txt", TestServer.TakeRequests());

            Application.wantsToQuit += stay;
            note.transform.Find("grid/btn_no").SendMessage("OnClick");
            Assert.True(quitAsked);
        }
        finally
        {
            // The handler is removed and the served file put back even if an assertion fails,
            // since later tests start against the same server.
            Application.wantsToQuit -= stay;
            File.WriteAllText(upVersion, served);
        }
        // the server has no newer version now: a retry ends the start
        note.transform.Find("grid/btn_ok").SendMessage("OnClick");
        Assert.True(GameStart.RunUntil(Started));
        Assert.False(note.activeSelf);
    }

    [Fact]
    public void ADownloadOverALargerLeftoverZipGetsTheServedFile()
    {
        Assert.NotNull(GameStart.Lua);
        // The first line of url_define.txt holds key=url; the URL after '=' points at the server
        // list, whose file name is then swapped for the zip's path.
        string url = File.ReadAllLines(GameStart.DataDir + "/Resources/Start/url_define.txt")[0].Split('=')[1];
        string dst = Root + "Tmp/leftover/script.zip";
        Directory.CreateDirectory(Path.GetDirectoryName(dst));
        // A 2048-byte file of zeros is left where the download will be written.
        File.WriteAllBytes(dst, new byte[2048]);
        bool ok = false;
        // ReadToFile reports through the callback, and ok keeps its success flag.
        new CustomHttpItem("script.zip", url.Replace("server_list.xml", "win/1.0.0.1/script.zip"), dst, (key, isSuccess) => ok = isSuccess).ReadToFile();
        Assert.True(ok);
        // Byte equality with the served zip shows the leftover was replaced and none of its extra
        // bytes remain.
        Assert.Equal(File.ReadAllBytes(Path.Combine(TestServer.Folder, "win/1.0.0.1/script.zip")), File.ReadAllBytes(dst));
    }

    [Fact]
    public void LuaStartManagerAnswersFromTheStartData()
    {
        Assert.Equal("1.0.0.1", GameStart.Eval("LuaStartManager:GetAppVersion()"));
        Assert.Equal("Checking for updates", GameStart.Eval("LuaStartManager:GetStartConstText('CheckVersion')"));
        // An unknown const text key comes back as itself.
        Assert.Equal("NoSuchText", GameStart.Eval("LuaStartManager:GetStartConstText('NoSuchText')"));
        GameStart.Do("LuaStartManager:SetStartLabelText('UpgradeInstall')");
        // SetStartLabelText puts the const text for the key into the loading screen's bottom
        // label.
        Assert.Equal("Installing the update", Text(GameObject.Find("start_loading"), "anchor_b/txt"));
        Assert.Equal("Welcome to the test server", GameStart.Eval("LuaStartManager:GetGameConfigValue('LoginNotice')"));
        // A missing config key gives nil, which Eval returns as the string "nil".
        Assert.Equal("nil", GameStart.Eval("LuaStartManager:GetGameConfigValue('NoSuchKey')"));

        // The server list arrives through a callback, so frames run until the global is set.
        GameStart.Do("serverlist = nil; LuaStartManager:RequestServerlist(function(r) serverlist = r end)");
        Assert.True(GameStart.RunUntil(() => GameStart.Eval("serverlist") != "nil"));
        Assert.Equal("1", GameStart.Eval("serverlist"));
    }

    [Fact]
    public void ActivationIsSentOnceAndAnsweredOnTheMainThread()
    {
        GameStart.Do("activation = nil; LuaStartManager:SetActivityDelegate(function(r) activation = r end)");
        TestServer.TakeRequests();
        GameStart.Do("LuaStartManager:RequestActivation(LuaStartManager:GetActivityUrl() .. 'A1B2', 'POST')");
        // Half a second passes with no frames run, and activation must still be nil: the answer
        // reaches Lua only while frames run, not from the request's own thread.
        System.Threading.Thread.Sleep(500);
        Assert.Equal("nil", GameStart.Eval("activation"));

        Assert.True(GameStart.RunUntil(() => GameStart.Eval("activation") != "nil"));
        string[] asked = TestServer.TakeRequests();
        // Exactly one POST is made, carrying the game id and the code appended to the activity
        // URL.
        Assert.Equal(new[] { "POST /activation?game=s2&code=A1B2" }, asked);
        // The answer Lua receives is all digits.
        Assert.Matches("^[0-9]+$", GameStart.Eval("activation"));
    }
}
