/*
 * Drives the resource layer end to end. Lua scripts ask LuaNormalSpawnManager and
 * LuaResourcesManager for objects and holds, while C# calls go straight to ResourceManager,
 * ObjSpawnManager, AssetSpawnManager and ConfigManager. Each test starts a request and pumps
 * frames with RunUntil or EngineHost.Step until a callback has fired. It then checks both the
 * delivered object and the managers' bookkeeping: Loaded, ResHolds and the loading queues. Several
 * tests read Res into an unused local only so that its getter runs before any manager is used.
 */
using static GameStart;
using System;
using System.Globalization;
using System.IO;
using Engine.Resource;
using UniLua;
using UnityEngine;
using Xunit;

public class ResourceTests
{
    static ILuaState Lua { get { return GameStart.Lua; } }

    /// <summary>
    /// Reads GameStart.Lua and asks for the file type of the empty handle, discarding both results,
    /// then returns the shared instance; reading this property is how tests get those two calls
    /// made first.
    /// </summary>
    static ResourceManager Res
    {
        get
        {
            ILuaState lua = Lua;
            ResourceManager.Instance.GetFileType(ResHandle.Empty);
            return ResourceManager.Instance;
        }
    }

    /// <summary>
    /// Shorthand for a handle of the given name and type with 0 as the third argument; test 3
    /// indexes Res.Loaded and Res.ResHolds with such handles after Lua made the request, so equal
    /// arguments must find the same entry.
    /// </summary>
    static ResHandle H(string name, EResType t)
    {
        return ResHandle.CreateResHandle(name, t, 0);
    }

    [Fact]
    public void LuaSpawnsPooledPrefabAndReusesItAfterDestory()
    {
        Do("box = nil; LuaNormalSpawnManager:CreateWithCallback('test_box', 2001, function(name, obj) boxName = name; box = obj end)");
        Assert.True(RunUntil(() => LuaTrue("box ~= nil")));

        // The callback's object is read off the Lua stack top and popped at once, leaving the
        // stack as it was.
        Lua.GetGlobal("box");
        GameObject go = LuaObject.GetLuaObject(Lua, -1).gameObject;
        Lua.Pop(1);
        Assert.True(LuaTrue("boxName == 'test_box'"));
        Assert.True(go.activeInHierarchy);
        Assert.Equal(new Vector3(0, 0.5f, 0), go.transform.Find("body/head").localPosition);
        Assert.NotNull(go.transform.Find("weapon_point"));
        Assert.Equal(new Vector3(1, 2, 1), go.GetComponent<BoxCollider>().size);

        // Destroying returns the object to the pool: it is deactivated and moved under
        // ObjSpawnManager's transform rather than destroyed.
        Do("LuaNormalSpawnManager:Destory(box)");
        Assert.False(go.activeSelf);
        Assert.Equal(ObjSpawnManager.Instance.transform, go.transform.parent);

        // The repeat request is checked without pumping frames, so the pooled instance is handed
        // back during the Lua call itself.
        Do("again = nil; LuaNormalSpawnManager:CreateWithCallback('test_box', 2001, function(name, obj) again = obj end)");
        Assert.True(LuaTrue("again == box"));
        Assert.True(go.activeSelf);
        Do("LuaNormalSpawnManager:Destory(again)");
    }

    [Fact]
    public void UnknownPrefabReportsNilAndTheNextLoadStillCompletes()
    {
        // ghost starts at 1 so that a nil passed to the callback becomes visible; the second
        // request is queued behind the failing one to show that the failure does not stall later
        // loads.
        Do("ghost = 1; ghostName = nil; LuaNormalSpawnManager:CreateWithCallback('no_such_box', 2001, function(name, obj) ghostName = name; ghost = obj end)");
        Do("other = nil; LuaNormalSpawnManager:CreateWithCallback('test_box', 2001, function(name, obj) other = obj end)");
        Assert.True(RunUntil(() => LuaTrue("ghostName ~= nil and other ~= nil")));
        Assert.True(LuaTrue("ghost == nil"));
        // After both callbacks no request may remain in either loading queue.
        Assert.Equal(0, ObjSpawnManager.Instance.Loading.Size);
        Assert.Equal(0, Res.Loadings.Size);
        Do("LuaNormalSpawnManager:Destory(other)");
        // goesOn becomes true only if an empty name with a nil callback, and destroying nil, both
        // return without raising a Lua error.
        Do("goesOn = false; LuaNormalSpawnManager:CreateWithCallback('', 2001, nil); LuaNormalSpawnManager:Destory(nil); goesOn = true");
        Assert.True(LuaTrue("goesOn"));
    }

    [Fact]
    public void HoldsPreloadsAndContainActOnTheLoadedTable()
    {
        ResHandle clip = H("ui_tick", EResType.Sound);
        // Preloading makes the sound resident with a reference count of 0, so it is cached while
        // nothing holds it.
        Assert.True(LuaTrue("LuaResourcesManager:ContainRes('ui_tick', 2007) == false"));
        Do("LuaResourcesManager:PreloadRes('ui_tick', 2007)");
        Assert.True(RunUntil(() => LuaTrue("LuaResourcesManager:ContainRes('ui_tick', 2007)")));
        Assert.Equal(0, Res.Loaded[clip].Ref);

        ResHandle mat = H("m_box", EResType.GameMaterial);
        // Two holds on one material count 2 in ResHolds yet add only 1 to the loaded entry;
        // removing both drops the hold entry and returns the loaded count to 0, while the loaded
        // entry itself stays.
        Do("LuaResourcesManager:AddResHold('m_box', 2004); LuaResourcesManager:AddResHold('m_box', 2004)");
        Assert.True(RunUntil(() => Res.ResHolds[mat].m_Obj != null));
        Assert.Equal(2, Res.ResHolds[mat].Ref);
        Assert.Equal(1, Res.Loaded[mat].Ref);
        Do("LuaResourcesManager:RemoveResHold('m_box', 2004); LuaResourcesManager:RemoveResHold('m_box', 2004)");
        Assert.False(Res.ResHolds.ContainsKey(mat));
        Assert.Equal(0, Res.Loaded[mat].Ref);
    }

    [Fact]
    public void CsvTableReadsTheSameWhateverTheCulture()
    {
        ResourceManager res = Res;
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            // de-DE writes decimals with a comma, so a culture-dependent parse of the table would
            // not give 55.5; the finally block restores the culture for later tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            ConfigManager.Instance.AddCsvFile("template", typeof(TemplateConfig));
            ConfigManager.Instance.LoadAllConfig();
            Assert.True(RunUntil(() => ConfigManager.Instance.IsAllLoaded()));
            Assert.Equal(55.5f, ConfigManager.Instance.GetCsvConfig<TemplateConfig>(1).Weight);
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void CsvTableLoadsIntoTypedRecords()
    {
        ResourceManager res = Res;
        ConfigManager.Instance.AddCsvFile("template", typeof(TemplateConfig));
        ConfigManager.Instance.LoadAllConfig();
        Assert.True(RunUntil(() => ConfigManager.Instance.IsAllLoaded()));
        // Row 2 covers each column kind: string, int, float, bool and an enum.
        TemplateConfig bob = ConfigManager.Instance.GetCsvConfig<TemplateConfig>(2);
        Assert.Equal("Bob", bob.Name);
        Assert.Equal(41, bob.Age);
        Assert.Equal(80f, bob.Weight);
        Assert.True(bob.IsEmpty);
        Assert.Equal(TemplateConfig.ETest.Red, bob.Camp);
        Assert.Equal(55.5f, ConfigManager.Instance.GetCsvConfig<TemplateConfig>(1).Weight);
    }

    [Fact]
    public void CoreResourcesFromTheShaderAndPreloadListsAreKept()
    {
        // These are available without any load request or frame pump.
        Assert.NotNull(Res.GetShader("Game/Diffuse"));
        Assert.True(Res.ContainRes(H("Game/Diffuse", EResType.GameShader)));
        Assert.IsType<Font>(CoreRes.GetFont("msyh"));
        Assert.NotNull(CoreRes.GetAnimTemplete("any"));
    }

    [Fact]
    public void UnpackTexturesLoadedTogetherArriveInOneFrame()
    {
        Texture2D icon = null, frame = null;
        ResourceManager res = Res;
        // With the per-frame count at 0, a single Step must deliver both textures, told apart by
        // their sizes (2 wide versus 8 by 4); the count is set back to 1 at the end.
        LKFileLoader.LoadCountPerFrame = 0;
        Res.Load(H("ui_icon", EResType.UITex), (h, o) => icon = (Texture2D)o);
        Res.Load(H("ui_frame", EResType.UITex), (h, o) => frame = (Texture2D)o);
        EngineHost.Step();
        Assert.Equal(2, icon.width);
        Assert.Equal(8, frame.width);
        Assert.Equal(4, frame.height);
        LKFileLoader.LoadCountPerFrame = 1;
    }

    [Fact]
    public void AssetNamedWithExtensionIsFound()
    {
        AudioClip clip = null;
        ResourceManager res = Res;
        // The name carries its .ogg extension yet still resolves to the clip.
        AssetSpawnManager.Instance.SpawnAsset(H("ui_click.ogg", EResType.Sound), (h, o) => clip = (AudioClip)o);
        Assert.True(RunUntil(() => clip != null));
        Assert.Equal(0.5f, clip.length);
        AssetSpawnManager.Instance.UnspawnAsset(clip);
    }

    [Fact]
    public void SceneBundleLoadsItsLevel()
    {
        bool done = false;
        ResourceManager res = Res;
        AssetSpawnManager.Instance.LoadLevelAdditive("test_level", () => done = true);
        Assert.True(RunUntil(() => done));
        Assert.NotNull(GameObject.Find("level_root/spawn_point"));
    }

    [Fact]
    public void UrlTextureIsCachedAndClearCacheRemovesIt()
    {
        string url = "file://" + Path.Combine(Program.FindRepo(), "Data/StreamingAssets/LKUpdate/Unpack/UITex/ui_frame.png");
        Texture2D tex = null;
        Res.Load(H(url, EResType.URLTex), (h, o) => tex = (Texture2D)o);
        Assert.True(RunUntil(() => tex != null));
        UnpackFileLoader urlLoader = Res.GetLoader().UnpackLoader;
        Assert.True(urlLoader.IsFileExists(url));
        // named by the url's md5, so the next run finds it (a string's hash code changes with every .NET process)
        Assert.True(File.Exists(urlLoader.GetWWWCachePath() + Eval("GameCore:GetMd5('" + url + "')")));
        // Clearing the cache through Lua with the same URL makes the loader report the file
        // missing again.
        Do("LuaResourcesManager:ClearCache('" + url + "')");
        Assert.False(urlLoader.IsFileExists(url));
    }

    [Fact]
    public void CancelledObjectRequestLeavesTheQueue()
    {
        // The callback fails the test if it is ever called; the same delegate instance is given to
        // CancelObject so that the request can be matched and dropped.
        Action<ResHandle, UnityEngine.Object> cb = (h, o) => Assert.Fail("cancelled request answered");
        ResourceManager res = Res;
        ObjSpawnManager.Instance.CreateObject(H("cancel_me", EResType.EmptyObject), cb);
        ObjSpawnManager.Instance.CancelObject(H("cancel_me", EResType.EmptyObject), cb);
        EngineHost.Step();
        Assert.Equal(0, ObjSpawnManager.Instance.Loading.Size);
    }

    [Fact]
    public void UnloadOfATypeWithoutPathRowIsHarmless()
    {
        // A GameUI handle has no path row, and unloading it still reports true.
        Assert.True(Res.GetLoader().LoaderUnload(H("x", EResType.GameUI)));
    }
}
