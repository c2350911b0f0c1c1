/*
 * Tests switching post effects on the main camera from Lua and the quality, screen and render
 * settings around them. Start sets up post effects and enters the level, then each test turns one
 * effect type on by index and inspects the component it adds: 0 glow, 1 colour correction, 3
 * screen blend. Private fields are read by reflection through Field. Each test turns off what it
 * turned on or restores its settings, because the camera and quality state are shared by every
 * test in the process.
 */
using System.Collections.Generic;
using System.Reflection;
using Engine.Effect;
using Engine.PostEffect;
using Engine.Resource;
using UnityEngine;
using Xunit;

public class PostEffectTests
{
    // the started program (its resource layer up, core shaders loaded) and the post effects on its main camera
    static void Start()
    {
        GameStart.Lua.GetTop();
        GameStart.Do("LuaQualityManager:InitPostEffect(0, 0); LuaQualityManager:EnterLevel()");
    }

    /// <summary>
    /// GetField returns null for an unknown name, so a wrong name throws on GetValue.
    /// </summary>
    static T Field<T>(object o, string name)
    {
        return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    [Fact]
    public void GlowGoesOnTheMainCameraWithItsCoreShadersAndOff()
    {
        Start();
        GameStart.Do("LuaQualityManager:SetPostEffectState(0, true)");
        PostEffectGlow glow = Camera.main.GetComponent<PostEffectGlow>();
        // The glow is only checked after two frames have passed.
        GameStart.Frames(2);
        Assert.True(glow.enabled);
        Shader compose = ResourceManager.Instance.GetShader("Game/PostEffect/glow_compose");
        Assert.NotNull(compose);
        // The glow holds the same shader instance the resource manager returns, not a copy.
        Assert.Same(compose, Field<Shader>(glow, "m_CompositeShader"));
        Assert.Same(ResourceManager.Instance.GetShader("Game/PostEffect/glow_cone_tap"), Field<Material>(glow, "m_BlurMaterial").shader);
        GameStart.Do("LuaQualityManager:SetPostEffectState(0, false)");
        // Turning the effect off removes the component rather than disabling it.
        Assert.Null(Camera.main.GetComponent<PostEffectGlow>());
    }

    [Fact]
    public void ScreenBlendRampsGlobalIntensityUpThenDown()
    {
        Start();
        GameStart.Do("LuaQualityManager:SetPostEffectState(3, true)");
        PostEffectScreenBlend blend = Camera.main.GetComponent<PostEffectScreenBlend>();
        GameStart.Frames(1);
        // The screen blend component stays disabled while it ramps.
        Assert.False(blend.enabled);
        Material mat = Field<Material>(blend, "m_ScreenBlendMat");
        List<float> seen = new List<float>();
        // Going up in steps of 0.25 per frame gives 0.25, 0.5, 0.75, then 1, which holds.
        GameStart.Do("LuaQualityManager:TrigerScreenBlend(true, 0.25)");
        for (int i = 0; i < 6; i++) { GameStart.Frames(1); seen.Add(mat.GetFloat("_Global_Intensity")); }
        Assert.Equal(new[] { 0.25f, 0.5f, 0.75f, 1f, 1f, 1f }, seen);
        Assert.False(blend.enabled);
        // Going down in steps of 0.5 from 1 gives 0.5, then 0 after two more frames.
        GameStart.Do("LuaQualityManager:TrigerScreenBlend(false, 0.5)");
        GameStart.Frames(1);
        Assert.Equal(0.5f, mat.GetFloat("_Global_Intensity"));
        GameStart.Frames(2);
        Assert.Equal(0f, mat.GetFloat("_Global_Intensity"));
        Assert.False(blend.enabled);
        GameStart.Do("LuaQualityManager:SetPostEffectState(3, false)");
    }

    [Fact]
    public void ColorCorrectionLoadsItsLutTexture()
    {
        Start();
        GameStart.Do("LuaQualityManager:SetPostEffectState(1, true)");
        PostEffectAmplifyColor amplify = Camera.main.GetComponent<PostEffectAmplifyColor>();
        // The LUT texture loads in the background, so frames run until it is set.
        Assert.True(GameStart.RunUntil(() => amplify.LutTexture != null));
        Assert.Equal("color_c_4", amplify.LutTexture.name);
        Assert.True(PostEffectAmplifyColor.ValidateLutDimensions(amplify.LutTexture));
        GameStart.Do("LuaQualityManager:SetPostEffectState(1, false)");
    }

    [Fact]
    public void UnknownEffectTypeIsReportedAndIgnored()
    {
        Start();
        // The component count on the camera is taken to show nothing was added.
        int before = Camera.main.GetComponents<Component>().Length;
        var logs = GameStart.Logged(() => GameStart.Do("LuaQualityManager:SetPostEffectState(9, true); after = 1"));
        Assert.Equal(before, Camera.main.GetComponents<Component>().Length);
        Assert.Contains("@ try to set post effect that is not exist!", logs);
        // The chunk went on past the unknown type, so after is 1.
        Assert.Equal("1", GameStart.Eval("after"));
    }

    [Fact]
    public void EffectPartNeedingHighQualityStaysOffAtLow()
    {
        Start();
        // At quality 0 the fire effect's high-quality part must not play.
        GameStart.Do("LuaEffectManager:StopAllEffects(); LuaQualityManager:SetGameQualityLevel(0); low = LuaEffectManager:PlayEffect('eff_fire')");
        // The Lua effect's GUID finds its GameObject.
        GameObject low = EffectManager.Instance.GetEffect(int.Parse(GameStart.Eval("low:GetGUID()")));
        Assert.True(GameStart.RunUntil(() => low.transform.childCount > 0));
        Assert.True(low.transform.GetChild(0).Find("flame").GetComponent<ParticleSystem>().isPlaying);
        // Only the child named h=sparks is off at low quality; flame still plays.
        Assert.False(low.transform.GetChild(0).Find("h=sparks").GetComponent<ParticleSystem>().isPlaying);
        // The effect is started at quality 2, then the level drops to 0. The sparks keep playing,
        // so the level in force at play time is what counts.
        GameStart.Do("LuaEffectManager:StopAllEffects(); LuaQualityManager:SetGameQualityLevel(2); high = LuaEffectManager:PlayEffect('eff_fire'); LuaQualityManager:SetGameQualityLevel(0)");
        GameObject high = EffectManager.Instance.GetEffect(int.Parse(GameStart.Eval("high:GetGUID()")));
        Assert.True(high.transform.GetChild(0).Find("h=sparks").GetComponent<ParticleSystem>().isPlaying);
        GameStart.Do("LuaEffectManager:StopAllEffects()");
    }

    [Fact]
    public void FpsSwitchWithoutGameMainLetsTheChunkGoOn()
    {
        Start();
        GameObject main = GameObject.Find("game_main");
        // Renaming game_main means it cannot be found by name while the fps switch runs.
        main.name = "game_main_away";
        // fps reaching 1 shows the chunk ran past SetFpsActive.
        GameStart.Do("fps = 0; LuaQualityManager:SetFpsActive(true); fps = 1");
        main.name = "game_main";
        Assert.Equal("1", GameStart.Eval("fps"));
    }

    [Fact]
    public void SystemInfoGivesItsNineValues()
    {
        Start();
        GameStart.Do("info = { LuaQualityManager:GetSystemInfo() }");
        // Values 1, 3 and 9 are checked against SystemInfo.
        Assert.Equal("9", GameStart.Eval("#info"));
        Assert.Equal(SystemInfo.operatingSystem, GameStart.Eval("info[1]"));
        Assert.Equal(SystemInfo.processorCount.ToString(), GameStart.Eval("info[3]"));
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, GameStart.Eval("info[9]"));
    }

    [Fact]
    public void ScreenAndRenderSettingsFromLua()
    {
        Start();
        // SetCamCullDis takes a count, then layer and distance pairs: layer 9 gets 50 and layer 10
        // gets 80.
        GameStart.Do("LuaCameraManager:Init(); LuaQualityManager:SetResolution(800, 600, false); LuaQualityManager:SetCamCullDis(2, 9, 50, 10, 80);" +
            "LuaQualityManager:SetFogState(true); LuaQualityManager:SetUnityQualityLevel(2); LuaQualityManager:SetFpsActive(true)");
        Assert.Equal("800 600", GameStart.Eval("table.concat({ LuaQualityManager:GetScreemSize() }, ' ')"));
        // The default size stays 1280 x 720 after the resolution is set to 800 x 600.
        Assert.Equal("1280 720", GameStart.Eval("table.concat({ LuaQualityManager:GetDefaultScreenSize() }, ' ')"));
        Assert.Equal(800, Startup.LastScreenWidth);
        Assert.Equal(50f, Camera.main.layerCullDistances[9]);
        Assert.Equal(80f, Camera.main.layerCullDistances[10]);
        Assert.True(RenderSettings.fog);
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        GameStart.Frames(1);
        // One frame later the fps text is among what GUI drew.
        Assert.Contains(GUI.drawn, d => d.text.StartsWith("fps "));
        // Every setting changed above is put back for later tests.
        GameStart.Do("LuaQualityManager:SetResolution(1280, 720, false); LuaQualityManager:SetFogState(false); LuaQualityManager:SetFpsActive(false);" +
            "LuaQualityManager:SetCamCullDis(2, 9, 0, 10, 0); LuaQualityManager:SetUnityQualityLevel(5)");
    }
}
