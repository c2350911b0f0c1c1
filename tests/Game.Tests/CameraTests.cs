/*
 * Drives the camera manager through its Lua bindings, and in places through its C# API, then
 * checks the main camera's transform, field of view, type and related objects after simulated
 * frames. The constructor resets shared state before every test. It creates the Lua global hero
 * once per process, then reinitialises the camera manager, puts the camera at (0, 2, -5) with zero
 * rotation, and puts the hero at the origin with identity rotation. Time moves only through
 * GameStart.Frames or EngineHost.Step, so each expected position is read after an exact frame
 * count. Lua runs through Do, and values come back as strings from GameStart.Eval.
 */
using static GameStart;
using System;
using System.IO;
using Game.CameraCT;
using Game.Common;
using Game.Skill;
using UniLua;
using UnityEngine;
using Xunit;

public class CameraTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this static flag is what limits creating the
    /// hero object and its Lua global to the first test.
    /// </summary>
    static bool ms_Ready;

    // each test: the started program; the main camera placed at a known spot, free of camera components; a Lua global `hero` (a LuaObject)
    public CameraTests()
    {
        ILuaState lua = GameStart.Lua;
        if (!ms_Ready)
        {
            ms_Ready = true;
            LuaObject hero = new GameObject("hero").AddComponent<LuaObject>();
            // PushThis leaves the object on the Lua stack, and SetGlobal pops it into the global
            // hero.
            hero.RefLua(0);
            hero.PushThis();
            lua.SetGlobal("hero");
        }
        // Init runs before SetLocation so the reset location is not overwritten. The hero's
        // rotation is reset in C# because some tests turn it by 90 degrees.
        Do("LuaCameraManager:Init(); LuaCameraManager:SetLocation(0, 2, -5, 0, 0, 0); hero:SetPosition(0, 0, 0)");
        Hero.rotation = Quaternion.identity;
    }

    static ILuaState Lua { get { return GameStart.Lua; } }

    static void Do(string chunk)
    {
        GameStart.Do(chunk);
    }

    static Transform Cam { get { return CameraManager.Instance.Main.transform; } }
    /// <summary>
    /// The hero is found by name on each access, so it must stay named "hero".
    /// </summary>
    static Transform Hero { get { return GameObject.Find("hero").transform; } }

    static float Seconds(float s)
    {
        // The step count is rounded to the nearest whole step, so a duration that is not a
        // multiple of the step runs slightly short or long; s is returned unchanged.
        GameStart.Frames(Mathf.RoundToInt(s / EngineHost.FixedStep));
        return s;
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        // The tolerance applies to the distance between the vectors, not to each component.
        Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + ", got " + actual);
    }

    [Fact]
    public void ThirdFollowKeepsTheSightOffsetWhileTheObjectMoves()
    {
        // With sight index 1 the camera keeps an offset of (0, 5, -10) from the hero and catches
        // up within one frame. With the hero at (10, 0, 5) the camera sits at (10, 5, -5), and its
        // forward is the direction to the hero, normalize(0, -5, 10).
        Do("LuaCameraManager:SetSight(1); LuaCameraManager:ThirdFollow(hero)");
        GameStart.Frames(1);
        Near(new Vector3(0, 5, -10), Cam.position);
        Do("hero:SetPosition(10, 0, 5)");
        GameStart.Frames(1);
        Near(new Vector3(10, 5, -5), Cam.position);
        Near(Vector3.Normalize(new Vector3(0, -5, 10)), Cam.forward);
        Assert.Equal(ECameraType.TrackCam, CameraManager.Instance.GetCameraType());
    }

    [Fact]
    public void SightAndItsTweensChangeTheDistanceOverTime()
    {
        // The asserts show the offsets for each sight index: 0 gives (0, 3, -6), 1 gives (0, 5,
        // -10) and 2 gives (0, 8, -15).
        Do("LuaCameraManager:SetSight(0); LuaCameraManager:ThirdFollow(hero)");
        GameStart.Frames(1);
        Near(new Vector3(0, 3, -6), Cam.position);
        // Halfway through the one-second tween, GetSight formats as 1.00, which the trims reduce
        // to "1", and the camera already sits at the sight-1 offset.
        Do("LuaCameraManager:TweenSight(2, 1)");
        Seconds(0.5f);
        Assert.Equal("1", GameStart.Eval("string.format('%.2f', LuaCameraManager:GetSight())").TrimEnd('0').TrimEnd('.'));
        Near(new Vector3(0, 5, -10), Cam.position);
        Seconds(0.5f);
        Near(new Vector3(0, 8, -15), Cam.position);
        // RoundTweenSight reaches index 0 after 0.5 s and is back at the previous index 2 after
        // another 0.5 s.
        Do("LuaCameraManager:RoundTweenSight(0, 0.5)");
        Seconds(0.5f);
        Near(new Vector3(0, 3, -6), Cam.position);
        Seconds(0.5f);
        Near(new Vector3(0, 8, -15), Cam.position);
        Do("LuaCameraManager:SetSightByFloat(0.5); LuaCameraManager:ChangeCameraZoom(2)");
        GameStart.Frames(1);
        Near(new Vector3(0, 8, -16), Cam.position);
        // Zoom is set back to 1 at the end of the test.
        Do("LuaCameraManager:ChangeCameraZoom(1)");
    }

    [Fact]
    public void SightIndexOutOfRangeIsIgnored()
    {
        // Index 3 and index -1 are both ignored, so after a second the sight still reads 1.
        Do("LuaCameraManager:SetSight(1); LuaCameraManager:SetSight(3); LuaCameraManager:TweenSight(-1, 1)");
        Seconds(1);
        Assert.Equal("1", GameStart.Eval("LuaCameraManager:GetSight()"));
        Do("LuaCameraManager:SetSightByFloat(9)");
        // A float above the range reads back as 2, the highest index these tests use.
        Assert.Equal("2", GameStart.Eval("LuaCameraManager:GetSight()"));
    }

    [Fact]
    public void SetFovTweensHoldsAndReturnsToTheBase()
    {
        // The asserts follow a linear rise from 40 to 60 over 1 s, which is 20 per second: 50 at
        // 0.5 s, 58 at 0.9 s. The value then holds at 60 until 1.5 s. Its return toward the base
        // runs at the acceleration speed of 30 per second, so it is 60 - 15 = 45 at 2.0 s and back
        // at 40 one second later.
        Do("LuaCameraManager:SetBaseFOV(40); LuaCameraManager:SetFovAccSpeed(30); LuaCameraManager:SetFOV(60, 1, 0.5, false)");
        Camera main = CameraManager.Instance.Main;
        Assert.Equal(40f, main.fieldOfView, 3);
        Seconds(0.5f);
        Assert.Equal(50f, main.fieldOfView, 2);
        Seconds(0.4f);
        Assert.Equal(58f, main.fieldOfView, 2);
        Seconds(0.5f);
        Assert.Equal(60f, main.fieldOfView, 2);
        Seconds(0.6f);
        Assert.InRange(main.fieldOfView, 44f, 45.01f);
        Seconds(1);
        Assert.Equal("40", GameStart.Eval("LuaCameraManager:GetBaseFOV()"));
        Assert.Equal(40f, main.fieldOfView, 3);
        Do("LuaCameraManager:SetFOV(70, 0, 0, true)");
        Assert.Equal(70f, main.fieldOfView, 3);
        Seconds(2);
        Assert.Equal(70f, main.fieldOfView, 3);
        Do("LuaCameraManager:SetFOV(40, 0, 0, true)");
    }

    [Fact]
    public void ShakeMovesTheCameraAndReturnsIt()
    {
        // At 0.1 s, a quarter of the 0.4 s cycle, the sine peaks. The amplitude has decayed to 0.5
        // - 0.25 × 0.1 = 0.475, so y is 2.475. At 0.3 s the shake is in its trough. After 0.9 s in
        // total, past the two cycles of 0.8 s, the camera is back at its start.
        Do("LuaCameraManager:SetCameraShakeData({ { amplitude = 0.5, cycle = 0.4, cycleCount = 2, ampAcceleration = -0.25 } })");
        CameraManager.Instance.ShakeBegin(ECameraShakeType.ECameraShake_VertNormal);
        Seconds(0.1f);
        Assert.Equal(2 + 0.475f, Cam.position.y, 2);
        Assert.Equal(-5f, Cam.position.z, 3);
        Seconds(0.2f);
        Assert.True(Cam.position.y < 2);
        Seconds(0.6f);
        Near(new Vector3(0, 2, -5), Cam.position);
    }

    // the skill's ShakeEvent calls the host delegate that EntityManager.SkillAdapterBegin sets to ShakeBegin
    [Fact]
    public void ShakeEventOfASkillShakesTheCamera()
    {
        Do("LuaCameraManager:SetCameraShakeData({ { amplitude = 0.5, cycle = 0.4, cycleCount = 1, ampAcceleration = 0 } })");
        // The test does not go through the entity layer, so it sets the host delegate itself.
        SkillCallbacks.ms_PlayCamShake = CameraManager.Instance.ShakeBegin;
        bool loaded = false, ended = false;
        SkillManager.Instance.PreloadInfos(new[] { 1001 }, (left, last) => loaded = true);
        Assert.True(RunUntil(() => loaded));
        GameSkill skill = SkillManager.Instance.CreateSkill(5, 1001, s => ended = true);
        skill.Cast(new[] { 9 });
        float top = 2;
        // The loop steps the engine and the skill together, for at most 60 frames, and records the
        // highest camera y.
        for (int i = 0; i < 60 && !ended; i++)
        {
            EngineHost.Step();
            skill.Update(Time.deltaTime);
            top = Mathf.Max(top, Cam.position.y);
        }
        SkillManager.Instance.DestroySkill(skill);
        Assert.True(ended);
        // The shake can outlast the skill, so the loop keeps stepping and sampling. The threshold
        // 2.45 sits below the 0.5 peak to allow for frame sampling.
        for (int i = 0; i < 15; i++)
        {
            EngineHost.Step();
            top = Mathf.Max(top, Cam.position.y);
        }
        Assert.True(top > 2.45f, "top " + top);
        Near(new Vector3(0, 2, -5), Cam.position);
    }

    [Fact]
    public void ShakeWithoutDataLeavesTheCamera()
    {
        // An empty data table must leave the camera where it is.
        Do("LuaCameraManager:SetCameraShakeData({})");
        CameraManager.Instance.ShakeBegin(ECameraShakeType.ECameraShake_VertNormal);
        Seconds(0.1f);
        Near(new Vector3(0, 2, -5), Cam.position);
    }

    [Fact]
    public void FixAtRunsTheShippedPathToItsEnd()
    {
        // The preload callback stores the name it reports. The hero stands at (10, 0, 0), turned
        // 90 degrees about y.
        Do("hero:SetPosition(10, 0, 0); loaded = nil; LuaCameraManager:PreloadCamPath(function(n, name) loaded = name end, 1, 'cam_road_show')");
        Hero.rotation = Quaternion.Euler(0, 90, 0);
        Assert.True(RunUntil(() => GameStart.Eval("loaded") == "cam_road_show"));
        Do("LuaCameraManager:FixAt(hero, 'cam_road_show', 0)");
        Seconds(0.5f);
        Assert.Equal(ECameraType.SmoothCam, CameraManager.Instance.GetCameraType());
        Near(new Vector3(2, 4, -3), Cam.position);
        Seconds(1);
        Near(new Vector3(7, 3.5f, -7), Cam.position);
        Seconds(1);
        Near(new Vector3(10, 3, -8), Cam.position);
        // The final forward is the hero's rotation applied to the path's end rotation of (15, -90,
        // 0).
        Near(Quaternion.Euler(0, 90, 0) * Quaternion.Euler(15, -90, 0) * Vector3.forward, Cam.forward);
        // With mode 0 the camera stays at the path end when the hero moves.
        Do("hero:SetPosition(20, 0, 0)");
        Seconds(0.5f);
        Near(new Vector3(10, 3, -8), Cam.position);
        // With mode 1 the camera follows the hero after the path ends. At hero x = 30 it sits at
        // (30, 3, -8), the same offset as (10, 3, -8) had at hero x = 10.
        Do("LuaCameraManager:FixAt(hero, 'cam_road_show', 1)");
        Seconds(2.5f);
        Do("hero:SetPosition(30, 0, 0)");
        GameStart.Frames(1);
        Near(new Vector3(30, 3, -8), Cam.position);
        Do("LuaCameraManager:ThirdFollow(hero)");
        GameStart.Frames(1);
        Assert.Equal(ECameraType.TrackCam, CameraManager.Instance.GetCameraType());
    }

    [Fact]
    public void UnknownPathLeavesTheCameraAndPreloadStillCallsBack()
    {
        // An unknown path leaves the camera where it is, and the camera type stays None.
        Do("LuaCameraManager:FixAt(hero, 'no_such_road', 0)");
        Seconds(0.5f);
        Near(new Vector3(0, 2, -5), Cam.position);
        Assert.Equal(ECameraType.None, CameraManager.Instance.GetCameraType());
        // Each name's callback receives the count still left, one getting 1 and the other 0 in
        // either order. That is why min and max are compared, and why an unknown name still gets
        // its callback.
        Do("left = {}; LuaCameraManager:PreloadCamPath(function(n, name) left[name] = n end, 2, 'no_such_road', 'cam_road_show')");
        Assert.True(RunUntil(() => GameStart.Eval("left.cam_road_show and left.no_such_road") != "nil"));
        Assert.Equal("0 1", GameStart.Eval("math.min(left.no_such_road, left.cam_road_show) .. ' ' .. math.max(left.no_such_road, left.cam_road_show)"));
    }

    [Fact]
    public void RoadFileRulesAndLoopingTracks()
    {
        // A row needs seven numbers, so a six-number row fails. A negative time fails, and a text
        // holding only comments and blank lines gives null.
        Assert.Null(CameraRoadByFile.Parse("bad", "0 1 2 3 0 0 0\n1 4 5 6 0 0"));
        Assert.Null(CameraRoadByFile.Parse("negative", "-1 1 2 3 0 0 0"));
        Assert.Null(CameraRoadByFile.Parse("comments", "# nothing\n\n"));
        // The track holds two points, x = 0 at t = 0 and x = 4 at t = 1, with a Loop wrap. The
        // "lerp Lerp" header maps to linear rotation interpolation.
        CameraTrack track = CameraRoadByFile.Parse("loop", "wrap Loop\nlerp Lerp\n0 0 0 0 0 0 0\n1 4 0 0 0 0 0");
        Assert.Equal(TrackLerpType.eLerpTypeLinear, track.m_RotLerpType);
        Lua.GetTop();
        CameraManager.Instance.FixPathByData(null, track);
        // After 1.5 s the Loop wrap brings t back to 0.5, so x is 2. With forced clamping, one
        // more second holds x at the end value of 4.
        Seconds(1.5f);
        Assert.Equal(2f, Cam.position.x, 3);
        Do("LuaCameraManager:SetCamTrackForceClamp(true)");
        Seconds(1);
        Assert.Equal(4f, Cam.position.x, 3);
        Do("LuaCameraManager:SetCamTrackForceClamp(false)");
    }

    [Fact]
    public void CameraAnimationTakesTheCameraAndGivesItBack()
    {
        Do("LuaCameraManager:SetSight(1); LuaCameraManager:ThirdFollow(hero); LuaCameraManager:SetAnimFOV(30); LuaCameraManager:PlayCameraAnimation('cam_anim_show', hero, 0.5)");
        // The animation may need frames to load, so the test waits for the animation camera type.
        Assert.True(RunUntil(() => CameraManager.Instance.GetCameraType() == ECameraType.CAM_PLAYER_ANIM));
        Seconds(0.5f);
        Near(Vector3.zero, Cam.position);
        Assert.True(CameraManager.Instance.Main.fieldOfView < 40);
        Seconds(0.6f);
        // After the animation the camera returns to third-person follow.
        Assert.Equal(ECameraType.TrackCam, CameraManager.Instance.GetCameraType());
        Do("LuaCameraManager:PlayCameraAnimation('cam_anim_show', hero, 0)");
        GameStart.Frames(1);
        // Stopping the current camera early also restores follow at the sight-1 offset.
        CameraManager.Instance.StopCurCamera();
        GameStart.Frames(1);
        Assert.Equal(ECameraType.TrackCam, CameraManager.Instance.GetCameraType());
        Near(new Vector3(0, 5, -10), Cam.position);
    }

    [Fact]
    public void RenderTextureForTheUiIsMadeAndFreed()
    {
        Do("LuaCameraManager:SetMaxRT(1); rt = LuaCameraManager:GetLuaRT(hero, 0, 1, 0, 0, 180, 0, 3, 0, 256, 128)");
        // The global is pushed, converted and then popped, so the Lua stack stays balanced.
        Lua.GetGlobal("rt");
        LuaRenderTexture rt = LuaBase.GetLuaObject(Lua, -1) as LuaRenderTexture;
        Lua.Pop(1);
        Assert.NotNull(rt);
        RenderTexture tex = rt.GetTexture();
        Assert.Equal(256, tex.width);
        Assert.True(tex.IsCreated());
        // The texture's camera sits at (0, 1, 3), relative to the hero at the origin.
        Camera cam = Array.Find(Camera.allCameras, c => c.targetTexture == tex);
        Near(new Vector3(0, 1, 3), cam.transform.position);
        // With the limit at 1, IsMaxLuaRT is true and a second request returns nil.
        Assert.Equal("true nil", GameStart.Eval("tostring(LuaCameraManager:IsMaxLuaRT()) .. ' ' .. tostring(LuaCameraManager:GetLuaRT(hero, 0, 0, 0, 0, 0, 0, 1, 0, 64, 64))"));
        Do("LuaCameraManager:ReleaseLuaRT(rt)");
        GameStart.Frames(1);
        Assert.False(tex.IsCreated());
        // Unity's overloaded equality reports the destroyed camera as null once the frame has
        // passed.
        Assert.True(cam == null);
        Assert.Equal("false", GameStart.Eval("LuaCameraManager:IsMaxLuaRT()"));
        // A second release of the same handle must be harmless. The limit is restored to 4.
        Do("LuaCameraManager:ReleaseLuaRT(rt); LuaCameraManager:SetMaxRT(4)");
    }

    // a Lua function that returned -1 stopped the calling chunk (Lua 5.1 takes it as a yield)
    [Fact]
    public void CallsWithoutTheirObjectLetTheScriptGoOn()
    {
        // Each call gets a nil object or an empty name. Each must return normally so that steps
        // reaches 6.
        Do(@"steps = 0
            LuaCameraManager:ThirdFollow(nil); steps = steps + 1
            LuaCameraManager:PlayCameraAnimation('', hero, 0); steps = steps + 1
            LuaCameraManager:PlayCameraAnimation('cam_anim_show', nil, 0); steps = steps + 1
            noRt = LuaCameraManager:GetLuaRT(nil, 0, 0, 0, 0, 0, 0, 1, 0, 64, 64); steps = steps + 1
            LuaCameraManager:ReleaseLuaRT(nil); steps = steps + 1
            LuaCameraManager:FixAt(nil, 'cam_road_show', 0); steps = steps + 1");
        Assert.Equal("6 nil", GameStart.Eval("steps .. ' ' .. tostring(noRt)"));
        // FixAt with nil still ends in SmoothCam. The end point (8, 3, 0) turned 90 degrees about
        // y is (0, 3, -8), which plus (10, 0, 0) matches the end seen in the FixAt test.
        Assert.True(RunUntil(() => CameraManager.Instance.GetCameraType() == ECameraType.SmoothCam));
        Seconds(2.5f);
        Near(new Vector3(8, 3, 0), Cam.position);
    }

    // a skill's dark scene (EntityManager.DarkScene calls SetMaskCameraState)
    [Fact]
    public void DarkSceneTurnsOnTheMaskCameraAndFadesInAMask()
    {
        // tests that build game_main anew in this process leave the mask manager's masks on the old one's panel
        UIMaskManager.Instance.Clear();
        Camera maskCam = GameObject.Find("mask_ui_camera").GetComponent<Camera>();
        Transform panel = GameObject.Find("mask_ui_panel").transform;
        // The mask camera turns on at once. The mask sprite appears under the panel only after
        // some frames.
        CameraManager.Instance.SetMaskCameraState(true);
        Assert.True(maskCam.enabled);
        UISprite sprite = null;
        Assert.True(RunUntil(() => (sprite = panel.GetComponentInChildren<UISprite>()) != null));
        Assert.Equal("game_main", panel.parent.name);
        Assert.Equal(maskCam.gameObject.layer, sprite.gameObject.layer);
        // The alpha fades in from near 0 and reaches GameConfig.CamMaskColor by 0.75 s.
        Assert.InRange(sprite.color.a, 0f, 0.1f);
        Seconds(0.25f);
        Assert.InRange(sprite.color.a, 0.25f, 0.4f);
        Seconds(0.5f);
        Assert.Equal(GameConfig.CamMaskColor, sprite.color);
        CameraManager.Instance.SetMaskCameraState(false);
        GameStart.Frames(1);
        Assert.False(maskCam.enabled);
        Assert.False(sprite.gameObject.activeInHierarchy);
        // Enabling again starts the fade anew from near-zero alpha.
        CameraManager.Instance.SetMaskCameraState(true);
        Assert.True(RunUntil(() => sprite.gameObject.activeInHierarchy));
        Assert.InRange(sprite.color.a, 0f, 0.1f);
        CameraManager.Instance.SetMaskCameraState(false);
    }

    [Fact]
    public void MainCameraSettingsAndLocation()
    {
        // Yaw 90 points the camera's forward along +x.
        Do("LuaCameraManager:SetLocation(1, 2, 3, 0, 90, 0); LuaCameraManager:SetCullingMask(7); LuaCameraManager:SetDepth(3); LuaCameraManager:SetBackground(1, 0, 0, 1)");
        Camera main = CameraManager.Instance.Main;
        Near(new Vector3(1, 2, 3), main.transform.position);
        Near(Vector3.right, main.transform.forward);
        Assert.Equal(7, main.cullingMask);
        Assert.Equal(3f, main.depth);
        Assert.Equal(Color.red, main.backgroundColor);
        CameraManager.Instance.SetCullScene(false);
        // With the mask at 7, turning scene culling off clears bit 0 and gives 6. Turning it back
        // on restores 7.
        Assert.Equal(6, main.cullingMask);
        CameraManager.Instance.SetCullScene(true);
        Assert.Equal(7, main.cullingMask);
        CameraManager.Instance.SetCullDistances(9, 50);
        // Index 40 lies beyond the 32 layers. The asserts show it leaves the layer 9 distance at
        // 50.
        CameraManager.Instance.SetCullDistances(40, 50);
        Assert.Equal(50f, main.layerCullDistances[9]);
        Do("LuaCameraManager:SetOrthographic(true); LuaCameraManager:SetOrthographicSize(8)");
        Assert.Equal("true", GameStart.Eval("LuaCameraManager:GetOrthographic()"));
        Assert.Equal(8f, main.orthographicSize);
        // The projection, culling mask and depth are restored for the next test.
        Do("LuaCameraManager:SetOrthographic(false); LuaCameraManager:SetCullingMask(-1); LuaCameraManager:SetDepth(0)");
    }
}
