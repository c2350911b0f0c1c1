/*
 * Skill playback and loading are checked through SkillManager. Preload clears the loaded infos and
 * loads the given skill files. Play casts one skill from caster 5 on target 9 and steps the engine
 * frame by frame. The SkillCallbacks delegates a test sets stamp their calls with the static Now
 * clock. Near then checks those times against the delays the skill data gives. Other tests cover
 * unknown event tags, quality levels, close-ups, the two-stage preload hand-over, asset params and
 * the finalizing of a cleared manager.
 */
using static GameStart;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Game.Common;
using Game.Skill;
using UnityEngine;
using Xunit;

public class SkillTests
{
    /// <summary>
    /// Reads GameStart.Lua ahead of any skill call, so whatever that getter sets up is in place
    /// first; the value itself is not kept.
    /// </summary>
    static void Start()
    {
        UniLua.ILuaState lua = GameStart.Lua;
    }

    // the skill files loaded afresh through SkillManager.PreloadInfos; the listener's calls
    static List<int> Preload(params int[] ids)
    {
        Start();
        // Dropping every loaded info first makes PreloadInfos read the files again instead of
        // finding them already held from an earlier test.
        SkillManager.Instance.ClearAllInfo();
        var calls = new List<int>();
        // Only the callback's second argument is recorded; tests check how many times the callback
        // ran and which id came with it.
        SkillManager.Instance.PreloadInfos(ids, (left, last) => calls.Add(last));
        // RunUntil's result is asserted, so a load that never calls back fails here rather than
        // later.
        Assert.True(RunUntil(() => calls.Count > 0));
        // A condition that is never true just lets three more steps run, so a second, unwanted
        // callback would still land in calls before they are returned.
        RunUntil(() => false, 3);
        return calls;
    }

    /// <summary>
    /// Seconds since the first step in Play, advanced by each step's Time.deltaTime; callbacks
    /// stamp their times from it.
    /// </summary>
    static float Now;

    // casts the skill on target 9 and updates it after each frame until its end callback; returns the end time
    static float Play(int id)
    {
        // -1 means "not ended": the loop stops once the end callback has written Now over it, and
        // the caller gets -1 back if that never happened within 120 steps.
        float end = -1;
        // 5 is the caster id that the callback assertions expect.
        GameSkill skill = SkillManager.Instance.CreateSkill(5, id, s => end = Now);
        skill.Cast(new[] { 9 });
        // The clock is set to zero after Cast, so times count from the first step.
        Now = 0;
        for (int i = 0; i < 120 && end < 0; i++)
        {
            EngineHost.Step();
            // Now is advanced before skill.Update, so an event that fires in the first update is
            // stamped with one frame's time rather than zero; Near allows a small lateness for
            // this.
            Now += Time.deltaTime;
            skill.Update(Time.deltaTime);
        }
        // The skill is destroyed after the loop whether or not it ended.
        SkillManager.Instance.DestroySkill(skill);
        return end;
    }

    static void Near(float expected, float actual)
    {
        // The window is one-sided: a time may not come before its expected value but may trail it
        // by up to two fixed steps, since events are seen only at frame boundaries; for 0.5 the
        // accepted range runs from 0.5 - 1e-4 up to 0.5 + 2 × FixedStep + 1e-4.
        Assert.InRange(actual, expected - 1e-4f, expected + EngineHost.FixedStep * 2 + 1e-4f);
    }

    [Fact]
    public void CastCallsEachHostDelegateAtItsDelayThenEnds()
    {
        Preload(1001);
        var at = new Dictionary<string, float>();
        SkillMoveData move = default(SkillMoveData);
        // The fixed-effect delegate checks every argument and hands back 77 as the effect id,
        // which the skill later passes to ms_DestoryEffect, hence the key "fx end 77".
        SkillCallbacks.ms_PlayFixedEffect = (caster, name, from, to, life, one, targets) =>
        {
            Assert.Equal(new object[] { 5, "fx_slash", "$AvatarRoot", "$AvatarHit", 0.5f, true, 9 },
                new object[] { caster, name, from, to, life, one, targets[0] });
            at["fx"] = Now;
            var ids = new PList<int>();
            ids.Add(77);
            return ids;
        };
        SkillCallbacks.ms_DestoryEntityEffect = (caster, name) => { };
        SkillCallbacks.ms_DestoryEffect = fx => at["fx end " + fx] = Now;
        // The move data is kept so its fields can be checked after the skill ends; reset must be
        // false for this move.
        SkillCallbacks.ms_CharacterMove = (caster, md, reset) => { at["move"] = Now; move = md; Assert.False(reset); };
        SkillCallbacks.ms_PlayAudio = (caster, name, loop, life) =>
        {
            Assert.Equal(new object[] { 5, "ui_click", false, 0.3f }, new object[] { caster, name, loop, life });
            at["audio"] = Now;
        };
        SkillCallbacks.ms_StopAudio = (caster, name) => at["audio end"] = Now;
        SkillCallbacks.ms_PlayCamShake = shake => { Assert.Equal(ECameraShakeType.ECameraShake_VertNormal, shake); at["shake"] = Now; };

        float end = Play(1001);

        Near(0, at["fx"]);
        // The effect plays at 0 with a 0.5 life, so it is destroyed at 0 + 0.5.
        Near(0.5f, at["fx end 77"]);
        Near(0.2f, at["move"]);
        Assert.Equal(EMoveType.MoveInTime, move.moveType);
        Assert.Equal(EMoveTarget.MT_Target, move.moveTarget);
        Assert.False(move.lookAtTarget);
        Assert.Equal(new Vector3(0, 0, 1.5f), move.offset);
        Assert.Equal(0.3f, move.moveTime);
        Assert.Equal(new[] { 9 }, move.targetIDs);
        Near(0.4f, at["audio"]);
        // The audio starts at 0.4 with a life of 0.3, so it stops at 0.4 + 0.3 = 0.7.
        Near(0.7f, at["audio end"]);
        Near(0.8f, at["shake"]);
        // The end callback comes at 0.8, the same time as the camera shake.
        Near(0.8f, end);
    }

    [Fact]
    public void PreloadInfosLoadsTwoFilesAndCallsBackOnce()
    {
        List<int> calls = Preload(1001, 1002);
        // Two files are loaded but PreloadInfos calls back only once, and either id is accepted
        // with that call.
        Assert.Single(calls);
        Assert.Contains(calls[0], new[] { 1001, 1002 });
        Assert.Equal(4, SkillManager.Instance.GetInfo(1001).GetEventList(0).Count);
        SkillInfo info = SkillManager.Instance.GetInfo(1002);
        Assert.Equal(50, info.m_CloseUpChance);
        Assert.Equal(1.2f, info.m_FFTime);
        // The flag chooses between two lengths of the before-list: 1.5 when true, the length the
        // skill reaches in a forced close-up in the close-up test, and 1 otherwise.
        Assert.Equal(1.5f, info.GetEventListTime(EEventListIndex.BeforeList, true));
        Assert.Equal(1f, info.GetEventListTime(EEventListIndex.BeforeList, false));
    }

    [Fact]
    public void UnknownEventTagIsReportedAndTheOtherSkillsStillLoad()
    {
        List<int> calls = null;
        // GameStart.Logged runs the preload and returns the error messages logged meanwhile; the
        // unknown FlashEvent in skill 9001 must be among them.
        var errors = GameStart.Logged(() => calls = Preload(9001, 1001), LogType.Error);
        Assert.Single(calls);
        Assert.Contains(errors, e => e.Contains("FlashEvent"));
        Assert.Equal(4, SkillManager.Instance.GetInfo(1001).GetEventList(0).Count);
        // The events of 9001 around the unknown tag still load, in this order.
        Assert.Equal(new[] { "DarkSceneEvent", "PlayAudio" },
            SkillManager.Instance.GetInfo(9001).GetEventList(0).ConvertAll(e => e.GetName()));
    }

    [Fact]
    public void EventAboveTheQualityLevelDoesNotPlay()
    {
        Preload(1002);
        int glows = 0;
        SkillCallbacks.ms_SetAnimState = (caster, state, speed, t) => { };
        SkillCallbacks.ms_PlayAttachedEffect = (caster, name, from, to, life) => { glows++; return new PList<int>(); };
        // Close-ups are forced off so that only the non-close-up events of 1002 play.
        GameSkill.CloseUpType = ECloseUpType.ForceClose;
        // The quality level is global, so the old one is restored in finally even if an assertion
        // fails.
        QualityLevelType old = GameQualitySetting.QualityLevel;
        try
        {
            GameQualitySetting.QualityLevel = QualityLevelType.Medium;
            Play(1002);
            // At Medium the attached effect is never played; at High it plays once, so the event's
            // required level lies above Medium.
            Assert.Equal(0, glows);
            GameQualitySetting.QualityLevel = QualityLevelType.High;
            Play(1002);
            Assert.Equal(1, glows);
        }
        finally { GameQualitySetting.QualityLevel = old; }
    }

    [Fact]
    public void CloseUpEventsPlayOnlyInACloseUpAndLengthenTheSkill()
    {
        Preload(1002);
        var cams = new List<string>();
        // Animation states and camera begin and end calls go into one list, so their order is
        // checked too.
        SkillCallbacks.ms_SetAnimState = (caster, state, speed, t) => cams.Add("anim " + state);
        SkillCallbacks.ms_CameraEventBeginCallback = (caster, res, resEx, bind, bindEx, life, t, max) => cams.Add(res + " " + bind + " " + life + " " + max);
        SkillCallbacks.ms_CameraEventEndCallback = (caster, res, resEx, bind, bindEx, life, t, max) => cams.Add("end " + res);
        try
        {
            GameSkill.CloseUpType = ECloseUpType.ForceClose;
            Near(1f, Play(1002));
            // Without a close-up only the two animation states run, and the skill ends at 1.
            Assert.Equal(new[] { "anim 1001", "anim 1" }, cams);
            cams.Clear();
            GameSkill.CloseUpType = ECloseUpType.ForceOpen;
            Near(1.5f, Play(1002));
            // With a close-up, the camera event runs with a 1.5 life and its end comes after the
            // last animation state; the skill lasts 1.5, the time GetEventListTime gives for the
            // before-list with true.
            Assert.Equal(new[] { "anim 1001", "cam_skill $AvatarRoot 1.5 True", "anim 1", "end cam_skill" }, cams);
        }
        finally { GameSkill.CloseUpType = ECloseUpType.Chance; }
    }

    [Fact]
    public void PreloadSkills2HandsOverEffectsThenCameraClips()
    {
        Preload(1001, 1002);
        var got = new List<string>();
        // Each stage receives the names to load and a continuation; calling next at once starts
        // the following stage, so the order in got is the order in which the stages are handed
        // over.
        SkillCallbacks.ms_PreloadAllEffectCallback = (names, next) => { got.Add(string.Join(",", names)); next(); };
        SkillCallbacks.ms_PreloadAllCamClip = (names, next) => { got.Add(string.Join(",", names)); next(); };
        GameQualitySetting.QualityLevel = QualityLevelType.Low;
        SkillManager.Instance.PreloadSkills2(new[] { 1001, 1002 }, () => got.Add("done"));
        // The effects of both skills come first as one list, then the camera clips, then the
        // caller's callback.
        Assert.Equal(new[] { "fx_slash,fx_hit", "cam_skill", "done" }, got);
    }

    // a stored skill asset whose event carries a param that event has not: that param is passed over, the event still loads
    [Fact]
    public void AssetParamUnknownToItsEventIsPassedOver()
    {
        Start();
        var asset = ScriptableObject.CreateInstance<SkillInfoAsset>();
        asset.m_Events = new[] { new SkillEventData { m_Name = "PlayAudio", m_Enbale = true,
            m_Params = new[] { new EventParamData("Volume", "1"), new EventParamData("Audio", "ui_click") } } };
        SkillInfo info = SkillInfo.CreateData(1004);
        // Serialize fills info from the asset; an event list holding PlayAudio shows that the
        // unknown Volume param did not drop the event.
        SkillInfoAsset.Serialize(asset, ref info);
        Assert.Equal(new[] { "PlayAudio" }, info.GetEventList(0).ConvertAll(e => e.GetName()));
    }

    /// <summary>
    /// NoInlining keeps the manager a local of this method, so once it returns only the weak
    /// reference points at it and the collector may free it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static WeakReference ClearedManager()
    {
        var manager = new SkillManager();
        manager.Clear();
        return new WeakReference(manager);
    }

    [Fact]
    public void ClearedSkillManagerIsFinalizedWithoutFault()
    {
        WeakReference manager = ClearedManager();
        // Collecting and then waiting for pending finalizers runs the manager's finalizer, if it
        // has one, inside the test; an exception thrown there would stop the test run.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        // IsAlive being false confirms the object really was collected, so its finalizer path was
        // reached.
        Assert.False(manager.IsAlive);
    }
}
