/*
 * Tests the effect manager through its Lua bindings: preloading, playing at a point, attaching to
 * a moving object, moving over time, pooling on stop, quality-gated particle children, unknown
 * names, and calls with missing arguments. Start stops every effect and unloads the pool first, so
 * the counts begin at zero. FramesUntil steps at most 100 frames until a condition holds. C# finds
 * an effect through the GUID its Lua handle reports, and Loaded means the asset has been attached
 * as a child of the effect root.
 */
using System;
using System.Collections.Generic;
using Engine.Effect;
using UnityEngine;
using Xunit;

public class EffectTests
{
    // the started program with the data packs installed, no effect playing or pooled
    static void Start()
    {
        GameStart.Lua.GetTop();
        GameStart.Do("LuaEffectManager:StopAllEffects()");
        EffectSpawmManager.Instance.UnloadUnused();
    }

    static bool FramesUntil(Func<bool> done)
    {
        // done() is evaluated again after the loop, so the result reflects the last step.
        for (int i = 0; i < 100 && !done(); i++) EngineHost.Step();
        return done();
    }

    // the effect a Lua global holds
    static GameObject Effect(string global)
    {
        return EffectManager.Instance.GetEffect(int.Parse(GameStart.Eval(global + ":GetGUID()")));
    }

    static bool Loaded(string global)
    {
        return Effect(global).transform.childCount > 0;
    }

    [Fact]
    public void PreloadCallsBackOnceWithTheCount()
    {
        Start();
        // The callback for two names runs once with 0, not once per name, and still once after
        // five more frames. Both effects then sit in the unused pool.
        GameStart.Do("preloads = {}; LuaEffectManager:Preload(function(n, name) preloads[#preloads + 1] = n end, 2, 'eff_fire', 'eff_spark')");
        Assert.True(FramesUntil(() => GameStart.Eval("#preloads") == "1"));
        GameStart.Frames(5);
        Assert.Equal("1", GameStart.Eval("#preloads"));
        Assert.Equal("0", GameStart.Eval("preloads[1]"));
        Assert.Equal(2, EffectSpawmManager.Instance.Unused.Size);
    }

    [Fact]
    public void LuaPlaysOneAtAPositionAndOneAttachedToAMovingObject()
    {
        Start();
        LuaObject runner = new GameObject("runner").AddComponent<LuaObject>();
        runner.PushThis();
        GameStart.Lua.SetGlobal("runner");
        // Fix places fire at (1, 2, 3), and Attach ties spark to runner. Each callback must fire
        // once when its effect ends.
        GameStart.Do("fixed, attached = 0, 0; fire = LuaEffectManager:PlayEffect('eff_fire'); LuaEffectManager:Fix(fire, 1, 1, 2, 3, function() fixed = fixed + 1 end);" +
            "spark = LuaEffectManager:PlayEffect('eff_spark'); LuaEffectManager:Attach(spark, runner, 1, function() attached = attached + 1 end)");
        Assert.True(FramesUntil(() => Loaded("fire") && Loaded("spark")));
        Assert.Equal(new Vector3(1, 2, 3), Effect("fire").transform.position);
        Assert.True(Effect("fire").GetComponentInChildren<ParticleSystem>().isPlaying);

        // After every step, the attached effect must sit exactly where runner is.
        for (int i = 0; i < 10; i++)
        {
            runner.transform.position += new Vector3(0.5f, 0, 0);
            EngineHost.Step();
            Assert.Equal(runner.transform.position, Effect("spark").transform.position);
        }
        Assert.True(FramesUntil(() => GameStart.Eval("fixed + attached") == "2"));
        GameStart.Frames(5);
        Assert.Equal("1 1", GameStart.Eval("fixed .. ' ' .. attached"));
        // Once both effects have ended, none remain in use.
        Assert.Equal(0, EffectSpawmManager.Instance.Usings.Size);
        UnityEngine.Object.Destroy(runner.gameObject);
    }

    [Fact]
    public void MoveCarriesTheEffectToThePointOverItsDurationThenCallsBack()
    {
        Start();
        // The effect moves from the origin to (10, 0, 0) over a duration of 1.
        GameStart.Do("moved = 0; m = LuaEffectManager:PlayEffect('eff_spark'); LuaEffectManager:Move(m, 0, 0, 0, 10, 0, 0, 1, 0, function() moved = moved + 1 end)");
        GameObject m = Effect("m");
        var xs = new List<float>();
        // x is sampled each frame until the callback fires. About 30 samples are expected, the
        // middle one near 5 and the last near 10.
        while (GameStart.Eval("moved") == "0" && xs.Count < 100)
        {
            xs.Add(m.transform.position.x);
            EngineHost.Step();
        }
        Assert.Equal("1", GameStart.Eval("moved"));
        Assert.InRange(xs.Count, 29, 32);
        Assert.InRange(xs[xs.Count / 2], 3, 7);
        Assert.InRange(xs[xs.Count - 1], 9.5f, 10);
    }

    [Fact]
    public void StopAllEffectsReturnsThemToThePoolAndTheNextPlayReusesOne()
    {
        Start();
        GameStart.Do("a = LuaEffectManager:PlayEffect('eff_fire')");
        Assert.True(FramesUntil(() => Loaded("a")));
        GameObject a = Effect("a");

        // Stopping deactivates the effect and halts its particles. Playing the same name again
        // returns the same pooled object, active and playing.
        GameStart.Do("LuaEffectManager:StopAllEffects()");
        Assert.False(a.activeSelf);
        Assert.False(a.GetComponentInChildren<ParticleSystem>(true).isPlaying);

        GameStart.Do("b = LuaEffectManager:PlayEffect('eff_fire')");
        Assert.Same(a, Effect("b"));
        Assert.True(a.activeSelf);
        Assert.True(a.GetComponentInChildren<ParticleSystem>().isPlaying);
    }

    [Fact]
    public void ParticlesNamedForAHigherQualityStayStillBelowIt()
    {
        Start();
        GameStart.Do("q = LuaEffectManager:PlayEffect('eff_fire')");
        Assert.True(FramesUntil(() => Loaded("q")));
        // Child 0 is the loaded asset. At Low, its "h=" child stays still.
        Transform q = Effect("q").transform.GetChild(0);
        Assert.True(q.Find("flame").GetComponent<ParticleSystem>().isPlaying);
        Assert.False(q.Find("h=sparks").GetComponent<ParticleSystem>().isPlaying);

        GameQualitySetting.QualityLevel = QualityLevelType.High;
        GameStart.Do("LuaEffectManager:StopAllEffects(); q = LuaEffectManager:PlayEffect('eff_fire')");
        // The assert runs after Low is restored, so it relies on the choice made when the effect
        // started.
        GameQualitySetting.QualityLevel = QualityLevelType.Low;
        q = Effect("q").transform.GetChild(0);
        Assert.True(q.Find("h=sparks").GetComponent<ParticleSystem>().isPlaying);
    }

    [Fact]
    public void UnknownEffectIsReportedAndShowsNothing()
    {
        Start();
        // The failure must be logged, and the returned handle must still work, with no children.
        var logs = GameStart.Logged(() => { GameStart.Do("u = LuaEffectManager:PlayEffect('no_such_effect')"); GameStart.Frames(5); });
        Assert.Contains(logs, l => l.Contains("Load Effect Failed no_such_effect"));
        Assert.Equal("0", GameStart.Eval("u:GetChildCount()"));
    }

    [Fact]
    public void CallsWithoutAnEffectOrCallbackAreReportedAndLuaGoesOn()
    {
        Start();
        // Ten calls use nil effects, missing callbacks, self-attachment and zero times. Each must
        // return so that after reaches 10, and no affector may be left registered.
        GameStart.Do("e = LuaEffectManager:PlayEffect('eff_spark'); local M = LuaEffectManager; after = 0; for _, f in ipairs({" +
            "function() assert(M:PlayEffect('') == nil) end, function() M:Fix(nil, 1, 0, 0, 0) end, function() M:Attach(e, nil, 1) end," +
            "function() M:Attach(e, e, 1) end, function() M:Move(nil) end, function() M:Move(e, 0, 0, 0, 1, 1, 1, 1, 0) end, function() M:Accelerate(nil) end," +
            "function() M:Accelerate(e, 0, 0, 0, 1, 1, 1, 0, 0, 0, 1) end, function() M:Follow(nil, e) end, function() M:Follow(e, e, 0, 0, 0, 1) end}) do f(); after = after + 1 end");
        Assert.Equal("10", GameStart.Eval("after"));
        Assert.Equal(0, EffectManager.Instance.AffectorCount);
    }
}
