/*
 * Drives level and sub-scene loading through LuaSceneManager from Lua. Each test steps frames with
 * RunUntil or Frames until a Lua callback has set a global, then checks render settings,
 * lightmaps, shader globals and scene objects. LoadShanghai keeps every root object outside the
 * level's own roots across the load, so the start and earlier tests' objects survive it.
 * SimpleWorld's block and height grids are fed either by the level or directly through Map.
 * PathManagerEx paths come back through Walk, and AssertWalkable checks them cell by cell.
 */
using static GameStart;
using System;
using System.IO;
using System.Text;
using Engine.SimpleAI;
using UnityEngine;
using Xunit;

public class SceneTests
{
    /// <summary>
    /// Root names that belong to the level; LoadShanghai lets only these be replaced by a load.
    /// </summary>
    static readonly string[] ms_LevelRoots = { "render_root", "scene_root", "time_of_scene", "shanghai_sub" };

    static void Start()
    {
        // Reading GameStart.Lua is what ensures the Lua state is up before any script runs.
        Assert.NotNull(GameStart.Lua);
    }

    // the shipped level by day, through Lua as the game loads it; the objects of the start and of other tests are kept
    // (a level load replaces all but DontDestroyOnLoad objects)
    static void LoadShanghai()
    {
        Start();
        // Every root not named in ms_LevelRoots is marked DontDestroyOnLoad, because a level load
        // would otherwise destroy it.
        foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
            if (t.parent == null && Array.IndexOf(ms_LevelRoots, t.name) < 0)
                UnityEngine.Object.DontDestroyOnLoad(t.gameObject);
        // The callback stores its err argument, and loaded starts as nil, so a non-nil value means
        // the load has finished.
        GameStart.Do("loaded = nil; LuaSceneManager:LoadLevel('shanghai', 'day', 'shanghai_height', 'shanghai_obs', function(err) loaded = err end)");
        Assert.True(RunUntil(() => Eval("loaded") != "nil"));
    }

    static void AssertColor(Color expected, Color actual)
    {
        // Each channel is compared with Mathf.Approximately because colours go through float
        // conversions; the message shows both values on failure.
        Assert.True(Mathf.Approximately(expected.r, actual.r) && Mathf.Approximately(expected.g, actual.g) && Mathf.Approximately(expected.b, actual.b) && Mathf.Approximately(expected.a, actual.a), expected + " != " + actual);
    }

    [Fact]
    public void LoadLevelBuildsTheLevelWithItsMapsAndTimeOfScene()
    {
        LoadShanghai();

        // An empty err string is what a successful load reports.
        Assert.Equal("", Eval("loaded"));
        Assert.NotNull(GameObject.Find("scene_root/object_static/house"));
        Assert.Equal("day", Eval("LuaSceneManager:GetToSName()"));
        Assert.Equal(FogMode.Linear, RenderSettings.fogMode);
        Assert.Equal(150f, RenderSettings.fogEndDistance);
        Assert.Equal(256, LightmapSettings.lightmaps[0].lightmapFar.width);
        AssertColor(new Color(1, 0.9f, 0.6f, 1), Shader.GetGlobalColor("_GlobalRimColor"));

        SimpleWorld w = SimpleWorld.Instance;
        // 16 cells of size 2 make the grid 32 units wide.
        Assert.Equal(16, w.m_numberOfSide);
        Assert.Equal(2f, w.CellSize);
        Assert.True(w.IsBlocked(new Vector3(5, 0, 1)));
        Assert.False(w.IsBlocked(new Vector3(-5, 0, 1)));
        Assert.Equal(4f, w.GetHeightByPos(new Vector3(-5, 0, 1)));
        Assert.Equal(7.5f, w.GetHeightByPos(new Vector3(0, 0, 15)));
        // the free cell closed in by a ring of obstacles is out of reach
        Assert.False(w.IsBlocked(new Vector3(11, 0, 11)));
        // An unreachable target yields a path of one point, the start.
        Assert.Single(Walk(new Vector3(-5, 0, 1), new Vector3(11, 0, 11)));
        AssertWalkable(Walk(new Vector3(-5, 0, 1), new Vector3(11, 0, 1)));
    }

    // the UI's animation styles outlive a level load, as the UI is used after it (in a Player: this process keeps its roots)
    [Fact]
    public void PanelLoadedAfterALevelFindsTheAnimationStyles()
    {
        string output = GameStart.RunPlayer(GameStart.PlayerData("LevelData"), @"LuaSceneManager:LoadLevel('shanghai', 'day', 'shanghai_height', 'shanghai_obs', function()
            CALTENOManager:Load(nil, 'panel_a', 'panel_a', function(a) a:Show(); print('panel loaded'); GameCore:Quit() end, function() end) end)");
        Assert.Contains("panel loaded", output);
        // The panel must find its animation styles after the level replaced the scene.
        Assert.DoesNotContain("not found anim_style_node", output);
    }

    [Fact]
    public void SetTimeOfSceneAppliesItsFogAndColours()
    {
        LoadShanghai();
        // night is set only by the completion callback, so waiting for "true" waits for the switch
        // to end.
        GameStart.Do("night = nil; LuaSceneManager:SetTimeOfScene('night', function() night = true end)");
        Assert.True(RunUntil(() => Eval("night") == "true"));

        Assert.Equal("night", Eval("LuaSceneManager:GetToSName()"));
        Assert.Equal(FogMode.ExponentialSquared, RenderSettings.fogMode);
        Assert.Equal(0.03f, RenderSettings.fogDensity);
        AssertColor(new Color(0.05f, 0.07f, 0.15f, 1), RenderSettings.fogColor);
        AssertColor(new Color(0.4f, 0.45f, 0.7f, 1), Shader.GetGlobalColor("_GlobalLightColor"));
        Assert.Equal("shanghai_lightmap_night", LightmapSettings.lightmaps[0].lightmapFar.name);
        // After the switch, time_of_scene holds exactly one child.
        Assert.Equal(1, GameObject.Find("time_of_scene").transform.childCount);

        ShaderGlobalProperty globals = GameObject.Find(ShaderGlobalProperty.ms_Name).GetComponent<ShaderGlobalProperty>();
        globals.ClearRimColor();
        // The cleared rim colour shows only after a frame has passed.
        GameStart.Frames(1);
        AssertColor(Color.clear, Shader.GetGlobalColor("_GlobalRimColor"));
        // ResetRimColor applies at once, and it restores the night rim colour, not the day one
        // checked in the load test.
        globals.ResetRimColor();
        AssertColor(new Color(0.3f, 0.4f, 1, 1), Shader.GetGlobalColor("_GlobalRimColor"));
    }

    [Fact]
    public void SubSceneIsCachedWhenDestroyedAndRemovedWhenUnloaded()
    {
        LoadShanghai();
        // The callback receives the sub-scene's root object, which is kept in sub to compare
        // later.
        GameStart.Do("sub = nil; LuaSceneManager:LoadLevelAdditive('shanghai_sub', 'sub_scene_root', function(obj) sub = obj end)");
        Assert.True(RunUntil(() => Eval("sub") != "nil"));
        Assert.NotNull(GameObject.Find("shanghai_sub/teahouse"));
        Assert.Equal(FogMode.Exponential, RenderSettings.fogMode);

        // Destroying the sub-scene without the second argument removes it from the scene and
        // brings the level's linear fog back.
        GameStart.Do("LuaSceneManager:DestroyLevelAdditive(sub)");
        Assert.Null(GameObject.Find("shanghai_sub"));
        Assert.Equal(FogMode.Linear, RenderSettings.fogMode);
        GameStart.Do("again = nil; LuaSceneManager:LoadLevelAdditive('shanghai_sub', 'sub_scene_root', function(obj) again = obj end)");
        // A reload after a plain destroy returns the same object at once, from the cache.
        Assert.Equal("true", Eval("again == sub"));

        // Passing true removes the sub-scene from the cache as well, so the next load must wait
        // for a fresh object.
        GameStart.Do("LuaSceneManager:DestroyLevelAdditive(sub, true)");
        Assert.Null(GameObject.Find("shanghai_sub"));
        GameStart.Do("again = nil; LuaSceneManager:LoadLevelAdditive('shanghai_sub', 'sub_scene_root', function(obj) again = obj end)");
        Assert.True(RunUntil(() => Eval("again") != "nil"));
        Assert.NotNull(GameObject.Find("shanghai_sub/teahouse"));
    }

    [Fact]
    public void SubSceneLoadsWithNoRoomInTheCache()
    {
        LoadShanghai();
        // With a cache size of 0 the load must still call back.
        GameStart.Do("sub = nil; LuaSceneManager:SetMaxExistSubScene(0); LuaSceneManager:LoadLevelAdditive('shanghai_sub', 'sub_scene_root', function(obj) sub = obj end)");
        bool loaded = RunUntil(() => Eval("sub") != "nil");
        // The limit is set back to 1 before asserting, so a failed load does not leave a size of 0
        // for the tests that follow.
        GameStart.Do("LuaSceneManager:SetMaxExistSubScene(1)");
        Assert.True(loaded);
    }

    [Fact]
    public void ManualActiveShowsItsTargetsAfterTheirDelays()
    {
        LoadShanghai();
        GameObject a = GameObject.Find("scene_root/object_manual_active").transform.Find("lanterns/lantern_a").gameObject;
        GameObject b = a.transform.parent.Find("lantern_b").gameObject;
        // A second round checks that hiding and showing again repeats the same delays.
        for (int round = 0; round < 2; round++)
        {
            GameStart.Do("LuaSceneManager:SetManualActive('lanterns', true)");
            // Nothing shows in the same frame as the call.
            Assert.False(a.activeInHierarchy || b.activeInHierarchy);
            GameStart.Frames(20);
            // lantern_a shows within 20 frames, while lantern_b needs more than 20 but no more
            // than 50.
            Assert.True(a.activeInHierarchy);
            Assert.False(b.activeInHierarchy);
            GameStart.Frames(30);
            Assert.True(b.activeInHierarchy);
            GameStart.Do("LuaSceneManager:SetManualActive('lanterns', false)");
            // Turning the group off deactivates both targets at once, not after a delay.
            Assert.False(a.activeSelf || b.activeSelf);
        }

        Animation door = GameObject.Find("scene_root/object_manual_active/gate/door").GetComponent<Animation>();
        GameStart.Do("LuaSceneManager:SetManualActive('gate', true)");
        Assert.False(door.isPlaying);
        GameStart.Frames(35);
        // The gate's door animation starts only after its delay, within 35 frames.
        Assert.True(door.enabled && door.isPlaying);
    }

    [Fact]
    public void BirdFliesItsTrackAndStartsOver()
    {
        LoadShanghai();
        Transform bird = GameObject.Find("scene_root/object_dynamic/bird").transform;
        // The bird flies from start to turn and back again.
        Vector3 start = new Vector3(-6, 8, -6), turn = new Vector3(6, 8, 6);

        Assert.True(RunUntil(() => Vector3.Distance(bird.position, turn) < 0.2f));
        // The return leg gets a larger bound than the first RunUntil.
        Assert.True(RunUntil(() => Vector3.Distance(bird.position, start) < 0.2f, 150));
        GameStart.Frames(15);
        Assert.Equal(-6f, bird.position.z, 3);
        // Fifteen frames after reaching start, the bird sits on z = -6 with x past -5, so it has
        // set off along its track again.
        Assert.True(bird.position.x > -5);
    }

    // the dog stands where it is while it has no radius to run in, and runs about within it once it has one
    [Fact]
    public void DogStaysPutWithNoRadiusAndRunsWithinOne()
    {
        LoadShanghai();
        Transform dog = GameObject.Find("scene_root/object_dynamic/dog").transform;
        Component run = dog.GetComponent("AnimalRandomRun");
        // m_Radius is set through reflection because the component is reached only by its type
        // name.
        System.Reflection.FieldInfo radius = run.GetType().GetField("m_Radius");
        Vector3 home = dog.position;
        radius.SetValue(run, 0f);
        GameStart.Frames(120);
        // With a radius of 0, 120 frames leave the dog exactly where it stood.
        Assert.Equal(home, dog.position);

        radius.SetValue(run, 3f);
        Assert.True(RunUntil(() => Vector3.Distance(dog.position, home) > 1, 5));
        // 3.01 rather than 3 leaves room for float error at the edge of the radius.
        Assert.True(Vector3.Distance(dog.position, home) <= 3.01f);
    }

    [Fact]
    public void UnknownLevelCallsBackWithNoTimeOfScene()
    {
        LoadShanghai();
        GameStart.Do("loaded = nil; LuaSceneManager:LoadLevel('nowhere', 'day', 'nowhere_height', 'nowhere_obs', function(err) loaded = err end)");

        Assert.True(RunUntil(() => Eval("loaded") != "nil"));
        // An unknown level still reports success with an empty err, leaves no time-of-scene name
        // and sets SceneName to what was asked.
        Assert.Equal("", Eval("loaded"));
        Assert.Equal("", Eval("LuaSceneManager:GetToSName()"));
        Assert.Equal("nowhere", SceneManager.Instance.SceneName);
    }

    [Fact]
    public void LuaCallsWithBadArgumentsReturnNothingAndGoOn()
    {
        Start();
        // A number in place of the callback, then an empty level name, each make the call return
        // nothing, and the script carries on to went = 2.
        GameStart.Do("went = 0; LuaSceneManager:LoadLevelAdditive('shanghai_sub', 'sub_scene_root', 5); went = 1; LuaSceneManager:LoadLevelAdditive('', 'x', print); went = 2");
        Assert.Equal("2", Eval("went"));
        // Empty map names make LoadLevel return no values, so select('#', ...) counts 0.
        GameStart.Do("n = select('#', LuaSceneManager:LoadLevel('shanghai', 'day', '', '', function() end))");
        Assert.Equal("0", Eval("n"));
    }
    // a grid in SimpleWorld's map format: "side cellSize" then one number per cell, rows from -z
    static byte[] Map(int side, float cell, string cells)
    {
        return Encoding.ASCII.GetBytes(side + " " + cell + "\n" + cells);
    }

    /// <summary>
    /// The tests depend on MoveToPosition invoking its callback before it returns; otherwise the
    /// result would be null.
    /// </summary>
    static Vector3[] Walk(Vector3 from, Vector3 to)
    {
        Vector3[] path = null;
        PathManagerEx.Instance.MoveToPosition(from, to, p => path = p);
        return path;
    }

    // every cell the path's segments cross, sampled finely, is free
    static void AssertWalkable(Vector3[] path)
    {
        for (int i = 1; i < path.Length; i++)
            for (float t = 0; t <= 1; t += 0.01f)
                Assert.False(SimpleWorld.Instance.IsBlocked(Vector3.Lerp(path[i - 1], path[i], t)), "blocked at " + Vector3.Lerp(path[i - 1], path[i], t));
    }

    [Fact]
    public void SimpleWorldRejectsMapsThatAreNotOneGrid()
    {
        SimpleWorld w = SimpleWorld.Instance;
        // A 2x2 grid of unit cells spans -1 to 1 on x and z, and rows count from -z.
        w.LoadBlockAndHeight(Map(2, 1, "0 1 0 0"), Map(2, 1, "1 2 3 4"));
        Assert.Equal(2, w.m_numberOfSide);
        // (0.5, 0.5) is row 1, column 1, so the index is 1 * 2 + 1 = 3.
        Assert.Equal(3, w.GetIndexByPos(new Vector3(0.5f, 0, 0.5f)));
        // x = 1 is the grid's far edge, which counts as outside, giving -1.
        Assert.Equal(-1, w.GetIndexByPos(new Vector3(1, 0, 0)));
        // (0.5, -0.5) is row 0, column 1, so index 1, which holds a 1 in the block map.
        Assert.True(w.IsBlocked(new Vector3(0.5f, 0, -0.5f)));
        // (-0.5, 0.5) is row 1, column 0, so index 2, whose height is 3.
        Assert.Equal(3f, w.GetHeightByPos(new Vector3(-0.5f, 0, 0.5f)));

        // The two maps disagree on cell size, so the grid is dropped: the side is 0 and every
        // position counts as blocked.
        w.LoadBlockAndHeight(Map(2, 1, "0 0 0 0"), Map(2, 2, "1 2 3 4"));
        Assert.Equal(0, w.m_numberOfSide);
        Assert.True(w.IsBlocked(Vector3.zero));
        // Three values for a 2x2 grid do not fill it, so no position maps to an index.
        w.LoadBlockAndHeight(Map(2, 1, "0 0 0"), Map(2, 1, "1 2 3"));
        Assert.Equal(-1, w.GetIndexByPos(Vector3.zero));
        w.LoadBlockAndHeight(Map(2, 1, "0 0 0 x"), Map(2, 1, "1 2 3 4"));
        // The origin falls on index 3, the cell written "x", where the height reads 0.
        Assert.Equal(0f, w.GetHeightByPos(Vector3.zero));
    }

    [Fact]
    public void PathGoesStraightWhenFreeAndAroundWhatBlocks()
    {
        // 5x5, cells of 2: a wall on column 2 from row 0 to row 3
        string obs = "0 0 1 0 0  0 0 1 0 0  0 0 1 0 0  0 0 1 0 0  0 0 0 0 0";
        // A 5x5 grid of 2-unit cells spans -5 to 5, and each row's height equals its row number.
        SimpleWorld.Instance.LoadBlockAndHeight(Map(5, 2, obs), Map(5, 2, "0 0 0 0 0 1 1 1 1 1 2 2 2 2 2 3 3 3 3 3 4 4 4 4 4"));
        Vector3 a = new Vector3(-4, 0, -4), b = new Vector3(4, 0, -4);

        // A free straight line yields just its two end points.
        Assert.Equal(new[] { a, new Vector3(-4, 0, 4) }, Walk(a, new Vector3(-4, 0, 4)));
        Vector3[] around = Walk(a, b);
        Assert.Equal(a, around[0]);
        Assert.Equal(b, around[around.Length - 1]);
        AssertWalkable(around);
        // Only row 4, z from 3 to 5, is open past the wall, so the detour must reach z >= 3.
        Assert.Contains(around, p => p.z >= 3);
        // Every point between the ends has its y set to the grid height there.
        Assert.All(around[1..^1], p => Assert.Equal(SimpleWorld.Instance.GetHeightByPos(p), p.y));
        // a start inside the wall does not hold the walker in
        Vector3 inside = new Vector3(0, 0, -4);
        // (0, 0, -4) is column 2, row 0, inside the wall; the path still leads straight out to b.
        Assert.Equal(new[] { inside, b }, Walk(inside, b));
    }

    [Fact]
    public void PathStaysWhereNoWayLeads()
    {
        // 3x3: (1,0) and (0,1) blocked, so (0,0) reaches (1,1) only past two blocked corners
        SimpleWorld.Instance.LoadBlockAndHeight(Map(3, 1, "0 1 0 1 0 0 0 0 1"), Map(3, 1, "0 0 0 0 0 0 0 0 0"));
        Vector3 corner = new Vector3(-1, 0, -1);

        // The origin is cell 4, which is free but reachable only diagonally between the two
        // blocked cells, so the path stays at the start.
        Assert.Equal(new[] { corner }, Walk(corner, Vector3.zero));
        // (1, 1) falls on cell 8, which is blocked.
        Assert.Equal(new[] { corner }, Walk(corner, new Vector3(1, 0, 1)));
        // (5, 0, 0) lies outside the 3-unit grid.
        Assert.Equal(new[] { corner }, Walk(corner, new Vector3(5, 0, 0)));
        // A start outside the grid also yields a path of only itself.
        Assert.Equal(new[] { new Vector3(9, 0, 9) }, Walk(new Vector3(9, 0, 9), Vector3.zero));
    }
}
