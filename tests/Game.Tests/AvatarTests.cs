/*
 * Drives avatars end to end: each test makes a GameAvatar through AvatarSpawnManager, publishes
 * its Lua table as a global, dresses it by equip id from Lua and runs frames until loading
 * settles. It then checks joint parenting, effects, animation states, material overrides, shadows,
 * error reporting and the parsing of the transition table and AnimConfig text. Equip configs come
 * from a Lua GetEquipConfig over EquipConfigs, defined once by the Lua property, so tests read Lua
 * before anything else. Globals, ConfigPath, culture and the debug flag are put back in finally,
 * and each test removes its avatar.
 */
using static GameStart;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Engine.Resource;
using Game.Avatar;
using UniLua;
using UnityEngine;
using Xunit;

public class AvatarTests
{
    /// <summary>
    /// Set on the first read of Lua, so the camera and the equip configs are made once per run and
    /// shared by every test.
    /// </summary>
    static bool ms_Ready;

    // the started program with the data packs installed, a camera looking at
    // the avatars' spot, and the equipment configs Lua gives (GetEquipConfig: ID, Res, EquipType, Parent,
    // MaterialChange, Effects, BaseScale, AnimConfig)
    static ILuaState Lua
    {
        get
        {
            GameStart.Lua.GetTop();
            if (!ms_Ready)
            {
                ms_Ready = true;
                GameObject cam = new GameObject("avatar_camera");
                cam.AddComponent<Camera>();
                cam.transform.position = new Vector3(0, 1, -10);
                // Each entry lists the fields after the id in the order GetEquipConfig returns
                // them; 102's Effects value pairs an effect name with the joint it plays on, and
                // an id with no entry makes GetEquipConfig return nothing.
                GameStart.Do(@"EquipConfigs = {
                    [101] = { 'hero_body', 0, '$AvatarRoot', true, '', 1, 'Config/anim_hero_body.txt' },
                    [102] = { 'hero_sword', 0, '$WeaponRoot', true, 'eff_spark:$WeaponRoot', 1, '' } }
                    function GetEquipConfig(id)
                        local c = EquipConfigs[id]
                        if c then return id, unpack(c) end
                    end");
            }
            return GameStart.Lua;
        }
    }

    // an avatar made in C# as 004's Entity makes it, its Lua table the global `name`, dressed from Lua; frames until no
    // equip is loading
    static GameAvatar NewAvatar(string name, params int[] equips)
    {
        ILuaState lua = Lua;
        GameAvatar avatar = AvatarSpawnManager.Instance.CreateAvatar();
        avatar.Init();
        // PushThis leaves the avatar's Lua table on the stack and SetGlobal pops it into the
        // global, so the stack stays balanced and Lua code can call name:AddEquip.
        avatar.PushThis();
        lua.SetGlobal(name);
        foreach (int id in equips) GameStart.Do(name + ":AddEquip(" + id + ")");
        // select('#', ...) counts the ids returned, so this waits until nothing is loading and at
        // least one equip has loaded; an avatar whose every equip fails never meets it and the
        // assert fails.
        Assert.True(RunUntil(() => GameStart.Eval("select('#', " + name + ":GetLoadingEquipIDs())") == "0"
            && GameStart.Eval("select('#', " + name + ":GetLoadedEquipIDs())") != "0"));
        return avatar;
    }

    static Equip EquipOf(string avatar, int id)
    {
        // Eval only returns text, so the equip is parked in the global __equip, pushed back with
        // GetGlobal, converted and popped to leave the stack as it was; a value that is not an
        // Equip gives null.
        GameStart.Do("__equip = " + avatar + ":GetEquip(" + id + ")");
        Lua.GetGlobal("__equip");
        Equip equip = LuaObject.GetLuaObject(Lua, -1) as Equip;
        Lua.Pop(1);
        return equip;
    }

    static void Remove(GameAvatar avatar)
    {
        avatar.Final();
        AvatarSpawnManager.Instance.DestoryAvatar(avatar);
    }

    static void Pack(string name, string text)
    {
        // Writes the text into the client's unpacked LK store under name and flushes it, so a
        // later load by that path reads this text.
        string lk = PluginTool.Instance.GetClientDir("LKFile/Unpack");
        Assert.True(LKFileSystemMgr.InsertData(lk, name, Encoding.UTF8.GetBytes(text)));
        Assert.True(LKFileSystemMgr.Flush(lk));
    }

    [Fact]
    public void TwoEquipsByIdEndUpUnderTheJointsTheirConfigsName()
    {
        GameAvatar avatar = NewAvatar("avt", 101, 102);
        Equip body = EquipOf("avt", 101), sword = EquipOf("avt", 102);
        // $AvatarRoot is expected to be the avatar's own transform, while $WeaponRoot is the
        // HP_Weapons01 bone inside the body's instantiated prefab, so the sword sits on the body's
        // hand.
        Assert.Equal(avatar.transform, body.transform.parent);
        Assert.Equal("HP_Weapons01", sword.transform.parent.name);
        Assert.Equal(avatar.transform.Find("hero_body(Clone)/Bip001 Pelvis/Bip001 Spine1/Bip001 R Hand/HP_Weapons01").position, sword.transform.position);
        Assert.Equal("true", GameStart.Eval("avt:GetEquip(101):GetVisible() and avt:GetEquip(102):GetVisible()"));
        Remove(avatar);
    }

    [Fact]
    public void EffectsPlayOnJointsAndTimedOnesEnd()
    {
        GameAvatar avatar = NewAvatar("avt", 101, 102);
        GameStart.Do("avt:SetPosition(1, 0, 0); played = avt:PlayEffect('eff_fire', '$HeadRoot', 1)");
        Assert.Equal("true", GameStart.Eval("played"));
        // Names come back in the order added: the config's eff_spark from equipping, then
        // eff_fire, which is why Effects[0] and Effects[1] are matched to $WeaponRoot and
        // $HeadRoot below.
        Assert.Equal("eff_spark eff_fire", GameStart.Eval("table.concat({avt:GetEffectNames()}, ' ')"));
        GameStart.Frames(2);
        Transform head = avatar.GetTransform("$HeadRoot");
        Assert.Equal(head.position, Engine.Effect.EffectManager.Instance.GetEffect(avatar.Effects[1].EffectID).transform.position);
        Assert.Equal(avatar.GetTransform("$WeaponRoot").position, Engine.Effect.EffectManager.Instance.GetEffect(avatar.Effects[0].EffectID).transform.position);
        // The 1 passed to PlayEffect makes eff_fire timed, so after these frames only the config's
        // eff_spark is expected to remain.
        GameStart.Frames(30);
        Assert.Equal("eff_spark", GameStart.Eval("table.concat({avt:GetEffectNames()}, ' ')"));
        Remove(avatar);
    }

    [Fact]
    public void NonLoopingClipMovesOnToTheTablesNextState()
    {
        GameAvatar avatar = NewAvatar("avt", 101);
        Animation anim = EquipOf("avt", 101).GetComponent<Animation>();
        Assert.True(RunUntil(() => anim.IsPlaying("hero_walk")));

        // State 1001 is expected to play hero_attack once and then pass on to hero_idle by the
        // table's next state, ending 0.5 to 0.9 s of game time after attack was seen, with idle
        // then holding for 60 frames.
        GameStart.Do("avt:SetAnimationState(1001, true, true)");
        Assert.True(RunUntil(() => anim.IsPlaying("hero_attack")));
        float start = Time.time;
        Assert.True(RunUntil(() => anim.IsPlaying("hero_idle") && !anim.IsPlaying("hero_attack"), 60));
        Assert.InRange(Time.time - start, 0.5f, 0.9f);
        GameStart.Frames(60);
        Assert.True(anim.IsPlaying("hero_idle"));
        Remove(avatar);
    }

    [Fact]
    public void PausedClipGoesOnFromWhereItStoodOnResume()
    {
        GameAvatar avatar = NewAvatar("avt", 101);
        Animation anim = EquipOf("avt", 101).GetComponent<Animation>();
        GameStart.Do("avt:SetAnimationState(1001, true, true)");
        Assert.True(RunUntil(() => anim.IsPlaying("hero_attack")));
        GameStart.Frames(3);
        float at = anim["hero_attack"].time;
        // While paused the clip's time must not move over 30 frames; after resuming it must still
        // be attack and not already on to idle.
        GameStart.Do("avt:PauseAnim(true)");
        GameStart.Frames(30);
        Assert.Equal(at, anim["hero_attack"].time);
        GameStart.Do("avt:PauseAnim(false)");
        GameStart.Frames(5);
        Assert.True(anim.IsPlaying("hero_attack") && !anim.IsPlaying("hero_idle"));
        Remove(avatar);
    }

    [Fact]
    public void FirstRowOfTheTableHasItsNextStateToo()
    {
        GameAvatar avatar = NewAvatar("avt", 101);
        Animation anim = EquipOf("avt", 101).GetComponent<Animation>();
        // State 3 is the first data row of the transition table; its next state must work like the
        // others, taking hero_idle_min on to hero_idle within 30 frames.
        GameStart.Do("avt:SetAnimationState(3, true, true)");
        Assert.True(RunUntil(() => anim.IsPlaying("hero_idle_min")));
        Assert.True(RunUntil(() => anim.IsPlaying("hero_idle"), 30));
        Remove(avatar);
    }

    [Fact]
    public void MaterialOverrideShowsForItsLifeThenReverts()
    {
        GameAvatar avatar = NewAvatar("avt", 101, 102);
        Renderer body = EquipOf("avt", 101).GetComponent<Renderer>();
        Material original = body.sharedMaterial;

        // The override is expected to tint the shared material to (0.5, 0.8, 1, 1) while keeping
        // the original main texture, to reach both equips, to still show after 40 frames and to be
        // gone after 65.
        GameStart.Do("avt:SetMaterial('fx_frozen', 2, 0)");
        Assert.True(RunUntil(() => body.sharedMaterial != original));
        Material over = body.sharedMaterial;
        Assert.Equal(new Color(0.5f, 0.8f, 1, 1), over.color);
        Assert.Equal(original.mainTexture, over.mainTexture);
        Assert.Equal(over.color, EquipOf("avt", 102).GetComponent<Renderer>().sharedMaterial.color);

        GameStart.Frames(40);
        Assert.Equal(over, body.sharedMaterial);
        GameStart.Frames(25);
        Assert.Equal(original, body.sharedMaterial);
        Remove(avatar);
    }

    [Fact]
    public void ShadowIsAddedAndRemovedWithItsAvatar()
    {
        GameAvatar avatar = NewAvatar("avt", 101);
        // A shadow radius of 0.5 is expected to give a four-vertex quad 1 by 1, centred on the
        // avatar's x 2 and z 3 and raised 0.05 above y 0.
        GameStart.Do("avt:SetPosition(2, 0, 3); avt:SetShadowRadius(0.5); avt:SetTypeShadow(1)");
        MeshFilter quad = null;
        Assert.True(RunUntil(() => (quad = ShadowManager.Instance.GetComponentInChildren<MeshFilter>()) != null && quad.sharedMesh.vertexCount > 0));
        Bounds b = quad.sharedMesh.bounds;
        Assert.Equal(4, quad.sharedMesh.vertexCount);
        Assert.Equal(new Vector3(2, 0.05f, 3), b.center);
        Assert.Equal(new Vector3(1, 0, 1), b.size);

        // Removing the avatar is expected to empty this same shadow mesh within two frames; the
        // test keeps the MeshFilter it found to see that.
        Remove(avatar);
        GameStart.Frames(2);
        Assert.Equal(0, quad.sharedMesh.vertexCount);
    }

    [Fact]
    public void EquipWithoutConfigIsReportedAndTheOthersStillLoad()
    {
        // Reading Lua first runs the one-time setup outside the Logged capture.
        ILuaState lua = Lua;
        GameAvatar avatar = null;
        // 999 has no EquipConfigs entry, so GetEquipConfig returns nothing; the log must name the
        // id, while 101 and 102 still load in order and 102 still finds its joint.
        var logs = GameStart.Logged(() => avatar = NewAvatar("avt", 999, 101, 102));
        Assert.Contains(logs, l => l.Contains("999") && l.Contains("equipRes is empty"));
        Assert.Equal("101 102", GameStart.Eval("table.concat({avt:GetLoadedEquipIDs()}, ' ')"));
        Assert.Equal("HP_Weapons01", EquipOf("avt", 102).transform.parent.name);
        Assert.Equal("true", GameStart.Eval("avt:GetEquip(101):GetVisible()"));
        Remove(avatar);
    }

    [Fact]
    public void EquipWhosePrefabIsMissingIsDroppedAndTheOthersShow()
    {
        ILuaState lua = Lua;
        // 103 names a resource no prefab exists for; AddEquips is called from C# with it, and
        // within 5 frames nothing may be loading and only 101 may be loaded and visible. The entry
        // is cleared afterwards so later tests see the configs the setup made.
        GameStart.Do("EquipConfigs[103] = { 'no_such_equip', 0, '$AvatarRoot', true, '', 1, '' }");
        GameAvatar avatar = AvatarSpawnManager.Instance.CreateAvatar();
        avatar.Init();
        avatar.PushThis();
        lua.SetGlobal("avt");
        avatar.AddEquips(new int[] { 101, 103 }, true);
        Assert.True(RunUntil(() => GameStart.Eval("select('#', avt:GetLoadingEquipIDs())") == "0", 5));
        Assert.Equal("101", GameStart.Eval("table.concat({avt:GetLoadedEquipIDs()}, ' ')"));
        Assert.Equal("true", GameStart.Eval("avt:GetEquip(101):GetVisible()"));
        GameStart.Do("EquipConfigs[103] = nil");
        Remove(avatar);
    }

    [Fact]
    public void MissingLuaFunctionsAreReportedAndNotCalled()
    {
        var logs = new List<string>();
        // Each log is recorded as its type then its text, so StartsWith("Error ...") below checks
        // both the log type and the message.
        Application.LogCallback log = (c, s, t) => logs.Add(t + " " + c);
        ILuaState lua = Lua;
        GameAvatar avatar = NewAvatar("avt", 101);
        int top = lua.GetTop();
        Application.logMessageReceived += log;
        Debug.isDebugBuild = true;
        try
        {
            // GetEquipConfig and warn are saved in keep and cleared; the asserts then expect an
            // error about a missing main function, a warning naming 777, the stack back at its
            // recorded top and no Lua "attempt to call" error.
            GameStart.Do("keep = { GetEquipConfig, warn }; GetEquipConfig = nil; warn = nil");
            Assert.Null(EquipData.GetConfig(555).Res);
            GameStart.Do("avt:RemoveEquip(777)");
            Assert.Equal(top, lua.GetTop());
            Assert.Contains(logs, l => l.StartsWith("Error not found main function"));
            Assert.Contains(logs, l => l.StartsWith("Warning") && l.Contains("777"));
            Assert.DoesNotContain(logs, l => l.Contains("attempt to call"));
        }
        finally
        {
            // Everything changed above is put back even when an assert fails, so later tests see
            // the real GetEquipConfig and warn, the debug flag off and no leftover avatar.
            Debug.isDebugBuild = false;
            Application.logMessageReceived -= log;
            GameStart.Do("GetEquipConfig, warn = keep[1], keep[2]");
            Remove(avatar);
        }
    }

    [Fact]
    public void TransitionTableReadsTheSameWhateverTheCulture()
    {
        ILuaState lua = Lua;
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            // de-DE writes decimals with a comma, so a parse by the current culture would not give
            // the 0.2 and 0.1 expected from the shipped table after InitTransMap(true).
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            AnimationControl.InitTransMap(true);
            AnimStateTrans walkToRun = AnimationControl.GetCrossFadeTime(5, 6);
            Assert.True(walkToRun.trans);
            Assert.Equal(0.2f, walkToRun.crossFadeTime, 4);
            Assert.Equal(0.1f, AnimationControl.GetCrossFadeTime(1001, 1).crossFadeTime, 4);
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void TransitionTableRowsRules()
    {
        ILuaState lua = Lua;
        // ConfigPath is swapped to a packed test table and restored, with a reload, in finally, so
        // other tests read the shipped table.
        string path = AnimationControl.ConfigPath;
        try
        {
            // 3 states in AnimStateIndex order; no newline after the last row; a bad cell
            AnimationControl.ConfigPath = "Config/test_anim_controller.csv";
            // Columns a, b and c stand for states 3, 1 and 2. The asserts read -1 as no transition
            // and 10 plus a fraction as the next state with that fraction as fade time: row 3's
            // 10.2 gives next state 1 with 0.2, and row 2's 10.5 gives next state 1 with 0.5. The
            // bad x must not stop the load, which still returns 0.
            Pack(AnimationControl.ConfigPath, "state,name,a,b,c\n3,Idle1min,0.3,10.2,-1\n1,Idle1,0.1,x,0\n2,Idle2,-1,10.5,0.4");
            Assert.Equal(0, AnimationControl.InitTransMap(true));
            Assert.Equal(1, AnimationControl.GetNextState(3));
            Assert.Equal(0.2f, AnimationControl.GetCrossFadeTime(3, 1).crossFadeTime, 4);
            Assert.False(AnimationControl.GetCrossFadeTime(3, 2).trans);
            Assert.Equal(1, AnimationControl.GetNextState(2));
            Assert.Equal(0.5f, AnimationControl.GetCrossFadeTime(2, 1).crossFadeTime, 4);
            Assert.False(AnimationControl.GetCrossFadeTime(2, 3).trans);
            // A state with no row is expected to be its own next state.
            Assert.Equal(5001, AnimationControl.GetNextState(5001));
        }
        finally
        {
            AnimationControl.ConfigPath = path;
            AnimationControl.InitTransMap(true);
        }
    }

    [Fact]
    public void AnimConfigRowsRules()
    {
        AnimConfig config = new AnimConfig();
        // CRLF; a row naming a clip index that is not on the first line; no newline after the last row
        Assert.True(config.LoadFromString("idle,run,hit\r\n0,1,0\r\n0,5,7\r\n1,1,2\r\n0,6,1"));
        // Saving renumbers clips in order of first use, so the header becomes idle,hit,run; the
        // row 0,5,7, whose clip 7 the header lacks, is dropped. 1,1,2 (hit) becomes 1,1,1 and
        // 0,6,1 (run) becomes 0,6,2, with LF line ends and a final newline.
        Assert.Equal("idle,hit,run\n0,1,0\n1,1,1\n0,6,2\n", config.SaveToString());
        AnimState[] group1 = config.GetGroupAnims(1);
        Assert.Equal("hit", Assert.Single(group1).m_ClipName);
        // No row names group 9, yet two states are expected, as many as group 0 has.
        Assert.Equal(2, config.GetGroupAnims(9).Length);
        // A header with no rows fails to load.
        Assert.False(new AnimConfig().LoadFromString("idle,run"));
    }
}
