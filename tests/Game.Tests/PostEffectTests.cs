using System.Collections.Generic;
using System.Reflection;
using Engine.PostEffect;
using Engine.Resource;
using UnityEngine;
using Xunit;

public class PostEffectTests
{
    // the started program with its resource layer up (core shaders loaded) and the post effects on its main camera
    static PostEffectManager Post
    {
        get
        {
            GameStart.Lua.GetTop();
            ResourceManager.Instance.Init();
            PostEffectManager.Instance.Init(0, 0);
            PostEffectManager.Instance.EnterLevel();
            return PostEffectManager.Instance;
        }
    }

    static T Field<T>(object o, string name)
    {
        return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    [Fact]
    public void GlowGoesOnTheMainCameraWithItsCoreShadersAndOff()
    {
        Post.SetPostEffectState(EPostEffectType.Glow, true);
        PostEffectGlow glow = Camera.main.GetComponent<PostEffectGlow>();
        GameStart.Frames(2);
        Assert.True(glow.enabled);
        Shader compose = ResourceManager.Instance.GetShader("Game/PostEffect/glow_compose");
        Assert.NotNull(compose);
        Assert.Same(compose, Field<Shader>(glow, "m_CompositeShader"));
        Assert.Same(ResourceManager.Instance.GetShader("Game/PostEffect/glow_cone_tap"), Field<Material>(glow, "m_BlurMaterial").shader);
        Post.SetPostEffectState(EPostEffectType.PE_Glow, false);
        Assert.Null(Camera.main.GetComponent<PostEffectGlow>());
    }

    [Fact]
    public void ScreenBlendRampsGlobalIntensityUpThenDown()
    {
        Post.SetPostEffectState(EPostEffectType.ScreenBlend, true);
        PostEffectScreenBlend blend = Camera.main.GetComponent<PostEffectScreenBlend>();
        GameStart.Frames(1);
        Assert.False(blend.enabled);
        Material mat = Field<Material>(blend, "m_ScreenBlendMat");
        List<float> seen = new List<float>();
        Post.TrigerScreenBlend(true, 0.25f);
        for (int i = 0; i < 6; i++) { GameStart.Frames(1); seen.Add(mat.GetFloat("_Global_Intensity")); }
        Assert.Equal(new[] { 0.25f, 0.5f, 0.75f, 1f, 1f, 1f }, seen);
        Assert.False(blend.enabled);
        Post.TrigerScreenBlend(false, 0.5f);
        GameStart.Frames(1);
        Assert.Equal(0.5f, mat.GetFloat("_Global_Intensity"));
        GameStart.Frames(2);
        Assert.Equal(0f, mat.GetFloat("_Global_Intensity"));
        Assert.False(blend.enabled);
        Post.SetPostEffectState(EPostEffectType.ScreenBlend, false);
    }

    [Fact]
    public void ColorCorrectionLoadsItsLutTexture()
    {
        Post.SetPostEffectState(EPostEffectType.ColorCorrection, true);
        PostEffectAmplifyColor amplify = Camera.main.GetComponent<PostEffectAmplifyColor>();
        for (int i = 0; i < 50 && amplify.LutTexture == null; i++) GameStart.Frames(1);
        Assert.Equal("color_c_4", amplify.LutTexture.name);
        Assert.True(PostEffectAmplifyColor.ValidateLutDimensions(amplify.LutTexture));
        Post.SetPostEffectState(EPostEffectType.ColorCorrection, false);
    }

    [Fact]
    public void UnknownEffectTypeIsIgnored()
    {
        PostEffectManager post = Post;
        int before = Camera.main.GetComponents<Component>().Length;
        post.SetPostEffectState((EPostEffectType)9, true);
        Assert.Equal(before, Camera.main.GetComponents<Component>().Length);
    }
}
