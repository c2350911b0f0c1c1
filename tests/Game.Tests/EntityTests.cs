/*
 * Exercises entities, movement, skills, listeners and the Lua command bridge of the started game.
 * Each test drives it through Lua chunks run with Do, advances frames with Frames or RunUntil, and
 * reads results back either as strings through Eval or straight from EntityManager. Start loads
 * the level and adds equipment configs. Battle builds on Start: it clears every live entity, then
 * makes the field and the two fighters with ids 1 and 2 that Get looks up. EndBattle destroys the
 * three Lua globals Battle made. All tests share one program per process, so listeners, log
 * callbacks and list changes are undone in finally blocks.
 */
using static GameStart;
using System;
using System.Collections.Generic;
using Game.Common;
using UnityEngine;
using Xunit;

public class EntityTests
{
    /// <summary>
    /// Root transforms with these names are left out of the DontDestroyOnLoad loop in Start, so the
    /// level load may replace them; every other root survives the scene change.
    /// </summary>
    static readonly string[] ms_LevelRoots = { "render_root", "scene_root", "time_of_scene", "shanghai_sub" };

    // the started program, the managers RuntimeEditor hands to Lua, the skill adapter EntityManager sets when it
    // registers (other tests replace its callbacks), the shanghai level (walk grid and heights) with the objects of the
    // start kept, and Lua's equipment configs: the level's battle field (its joints are the battle positions) and a hero
    // with a sword (its effect on the head)
    static void Start()
    {
        // Reading Lua starts the program on its first use in the process; the returned stack top
        // is ignored.
        GameStart.Lua.GetTop();
        // One frame lets the start finish its per-frame setup before the chunks below call
        // EntityManager.
        GameStart.Frames(1);
        // The non-public instance method is called by reflection on every Start, so each test
        // begins with the adapter it sets rather than one an earlier test changed.
        typeof(EntityManager).GetMethod("SkillAdapterBegin", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(EntityManager.Instance, null);
        // Only parentless transforms are checked, because children go with their root.
        foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
            if (t.parent == null && Array.IndexOf(ms_LevelRoots, t.name) < 0)
                UnityEngine.Object.DontDestroyOnLoad(t.gameObject);
        // The global is reset first so the wait below sees this load's callback. The wait ends on
        // any non-nil argument, and what that argument is goes unchecked.
        GameStart.Do("loaded = nil; LuaSceneManager:LoadLevel('shanghai', 'day', 'shanghai_height', 'shanghai_obs', function(err) loaded = err end)");
        // RunUntil steps frames with its default 30 second limit, since the level is read in the
        // background.
        Assert.True(RunUntil(() => Eval("loaded") != "nil"));
        // Ids 100, 111 and 112 are the ones Battle passes to AddEquips: 100 for the field, 111 and
        // 112 for each fighter.
        GameStart.Do(@"
            EntityManager:AddEquipConfig(100, 'shanghai_battle', 0, '$AvatarRoot', false, '', 1, '')
            EntityManager:AddEquipConfig(111, 'hero_body', 0, '$AvatarRoot', true, '', 1, 'Config/anim_hero_body.txt')
            EntityManager:AddEquipConfig(112, 'hero_sword', 0, '$WeaponRoot', true, 'eff_spark:$HeadRoot', 1, '')");
    }

    // the battle field (tagged as the battle root) and one fighter per camp at its front battle position, dressed
    static void Battle()
    {
        Start();
        // Index 0 is destroyed until Size is 0, so the loop relies on DestoryEntity taking the
        // entity out of Usings; this frees ids 1 and 2 for the fighters.
        while (EntityManager.Instance.Usings.Size > 0)
            EntityManager.Instance.DestoryEntity(EntityManager.Instance.Usings[0]);
        // Fighter reads a joint's position and rotation from the field and uses them both as the
        // camp's battle position and as the entity's placement. SetPosXZ passes only x and z, so
        // the heights the tests read (3 and 5) are not set here.
        GameStart.Do(@"
            field = EntityManager:CreateEntity(100, 0); field:SetTag(1); field:AddEquips(100, -1, -1, true)
            function Fighter(id, camp, joint)
                local e = EntityManager:CreateEntity(id, 0)
                e:AddEquips(111, 112, -1, true)
                e:SetBattleIndex(4)
                local x, y, z, r = field:GetTransPosAndRot(joint)
                e:SetBattlePos(camp, x, y, z, r)
                e:SetPosXZ(x, z)
                e:SetRotation(r)
                return e
            end");
        // select('#', ...) counts the ids still loading; the field's joints must exist before
        // Fighter reads them.
        Assert.True(RunUntil(() => Eval("select('#', field:GetRoot():GetLoadingEquipIDs())") == "0"));
        GameStart.Do("blue = Fighter(1, 1, 'blue_5'); red = Fighter(2, 2, 'red_5')");
        // The sum is 0 only once both fighters have finished dressing.
        Assert.True(RunUntil(() => Eval("select('#', blue:GetRoot():GetLoadingEquipIDs()) + select('#', red:GetRoot():GetLoadingEquipIDs())") == "0"));
    }

    static void EndBattle()
    {
        GameStart.Do("EntityManager:DestoryEntity(blue); EntityManager:DestoryEntity(red); EntityManager:DestoryEntity(field)");
    }

    /// <summary>
    /// Returns null once the entity is destroyed, as the double-destroy test asserts.
    /// </summary>
    static Entity Get(int id)
    {
        return EntityManager.Instance.GetEntity(id);
    }

    [Fact]
    public void FightersOfBothCampsStandDressedAtTheirBattlePositions()
    {
        Battle();
        Entity blue = Get(1), red = Get(2);
        // Blue stands at its front joint blue_5 and red at red_5, on opposite sides of z = 0.
        Assert.Equal(new Vector3(0, 3, -4), blue.Pos);
        Assert.Equal(new Vector3(0, 5, 4), red.Pos);
        Assert.Equal(ECamps.BLUE, blue.Camp);
        Assert.Equal(ECamps.RED, red.Camp);
        // %.0f turns the rotation into plain text, so float digits don't affect the comparison.
        Assert.Equal("180", Eval("string.format('%.0f', red:GetRotation())"));
        Assert.Equal(blue.Pos, blue.Avatar.transform.position);
        // Only the prefix is checked; the instance under $WeaponRoot may carry more in its name.
        Assert.StartsWith("hero_sword", blue.GetEntityTrans("$WeaponRoot").GetChild(0).name);
        Assert.Equal("eff_spark", Eval("table.concat({blue:GetRoot():GetEffectNames()}, ' ')"));
        // the line centres the skills aim at are the battle root's joints for the fighters' camp and index
        Assert.Equal("0 0 -4 0", Eval("table.concat({blue:GetTransPosAndRot('$SelfLineCenter')}, ' ')"));
        // Red's other line centre is the same joint as blue's own line centre, (0, 0, -4) with
        // rotation 0.
        Assert.Equal("0 0 -4 0", Eval("table.concat({red:GetTransPosAndRot('$OtherLineCenter')}, ' ')"));
        // %g and %.0f keep the four values free of trailing digits.
        Assert.Equal("0 0 6 180", Eval("string.format('%g %g %g %.0f', blue:GetTransPosAndRot('$OtherCenter'))"));
        EndBattle();
    }

    [Fact]
    public void MoveToWalksRoundTheWallToThePointAndCallsBack()
    {
        Battle();
        Entity blue = Get(1);
        // The arguments are x, y, z, a range and the callback; with range 0 the entity must reach
        // (8, 0) itself.
        GameStart.Do("arrived = 0; blue:MoveTo(8, 0, 0, 0, function() arrived = arrived + 1 end)");
        var path = new List<Vector3>();
        // The position is recorded on every frame until the callback has run once.
        Assert.True(RunUntil(() => { path.Add(blue.Pos); return Eval("arrived") == "1"; }));
        // The callback gets y 0, but the entity ends at height 4.
        Assert.Equal(new Vector3(8, 4, 0), blue.Pos);
        Assert.DoesNotContain(path, p => Engine.SimpleAI.SimpleWorld.Instance.IsBlocked(p));
        // A straight walk from (0, -4) to (8, 0) never leaves -10 <= z < 10, so a point outside
        // shows the detour round the wall.
        Assert.Contains(path, p => p.z < -10 || p.z >= 10);
        // Five more frames show the callback runs only once.
        GameStart.Frames(5);
        Assert.Equal("1", Eval("arrived"));
        EndBattle();
    }

    [Fact]
    public void MoveToFromTheArrivalCallbackWalksOnAndCallsBackAgain()
    {
        Battle();
        Entity blue = Get(1);
        // The second MoveTo is started from inside the first one's callback and leads back to
        // blue's start at z = -4.
        GameStart.Do("legs = 0; blue:MoveTo(0, 0, -8, 0, function() legs = 1; blue:MoveTo(0, 0, -4, 0, function() legs = 2 end) end)");
        Assert.True(RunUntil(() => Eval("legs") == "2"));
        Assert.Equal(new Vector3(0, 3, -4), blue.Pos);
        EndBattle();
    }

    [Fact]
    public void MoveToAPointWithinRangeCallsBackAtOnce()
    {
        Battle();
        // From (0, -4) the target (0, -8) is 4 away, within range 5, so the callback runs without
        // a step.
        GameStart.Do("arrived = 0; blue:MoveTo(0, 0, -8, 5, function() arrived = arrived + 1 end)");
        GameStart.Frames(5);
        Assert.Equal("1", Eval("arrived"));
        Assert.Equal(new Vector3(0, 3, -4), Get(1).Pos);
        EndBattle();
    }

    // an effect eff_fire playing at p
    static bool FireAt(Vector3 p)
    {
        // childCount > 0 counts the effect only once its content is loaded; it must also be active
        // and exactly at p.
        return Array.Exists(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == "eff_fire" && t.gameObject.activeInHierarchy && t.childCount > 0 && t.position == p);
    }

    [Fact]
    public void CastSkillPlaysItsAnimationEffectAndSoundThenCallsTheEndFunction()
    {
        Battle();
        // The callback gets the skill id once its info is loaded, and CastSkill below needs that
        // info.
        GameStart.Do("info = nil; EntityManager:PreloadSkillInfo(function(left, id) info = id end, 1, 1003)");
        Assert.True(RunUntil(() => Eval("info") == "1003"));
        Animation body = Get(1).Avatar.GetComponentInChildren<Animation>();

        // Red (id 2) is added as blue's target before the cast, so the effect is expected at red's
        // $AvatarHit.
        GameStart.Do("ended = 0; blue:AddSkillTarget(2); blue:CastSkill(7, 1003, function() ended = ended + 1 end)");
        float start = Time.time;
        // The attack animation must start within 2 seconds.
        Assert.True(RunUntil(() => body.IsPlaying("hero_attack"), 2));
        Vector3 hit = Get(2).GetEntityTrans("$AvatarHit").position;
        Assert.True(RunUntil(() => FireAt(hit), 10));
        Assert.True(RunUntil(() => Eval("LuaAudioManager:IsPlaying('ui_click')") == "true", 10));
        Assert.Equal("0", Eval("ended"));
        Assert.True(RunUntil(() => Eval("ended") == "1", 30));
        // From cast to end function took between 0.7 and 0.8 seconds of game time.
        Assert.InRange(Time.time - start, 0.7f, 0.8f);
        // The fire effect is gone by the time the end function runs.
        Assert.False(FireAt(hit));
        // Ten more frames show the end function runs only once.
        GameStart.Frames(10);
        Assert.Equal("1", Eval("ended"));
        EndBattle();
    }

    [Fact]
    public void ListenerHearsTheOtherEntityEnterAndLeaveItsRadius()
    {
        Battle();
        // Red listens for event 0 (enter) and 1 (leave) with 2 as the last argument. Each record
        // is mover->owner plus the mover's z, and only blue has trigger events on. Walking from z
        // = -4 to 12 past red at z = 4, blue enters at 4 - 2 = 2 and leaves at 4 + 2 = 6.
        GameStart.Do(@"heard = {}
            function Heard(what) return function(mover, owner) heard[#heard + 1] = string.format('%s %d->%d z=%.0f', what, mover:GetID(), owner:GetID(), select(3, mover:GetPosition())) end end
            enterId = red:AddListener(0, Heard('enter'), 2); red:AddListener(1, Heard('leave'), 2)
            blue:SetIsTriggerEvent(true); arrived = false; blue:MoveTo(0, 0, 12, 0, function() arrived = true end)");
        Assert.True(RunUntil(() => Eval("arrived") == "true"));
        Assert.NotEqual("nil", Eval("enterId"));
        Assert.Equal("enter 1->2 z=2 | leave 1->2 z=6", Eval("table.concat(heard, ' | ')"));
        EndBattle();
    }

    [Fact]
    public void AnimStateSetFromLuaIsFoundByItsGroupAndState()
    {
        Start();
        // Loads a table named entity_test_anim from text: a header row of names and one data row.
        // SetAnimState then adds hero_walk for id 3001 in group 0.
        GameStart.Do(@"EntityManager:LoadFromString('entity_test_anim', 'hero_idle,hero_walk\n0,1,0\n')
            set = EntityManager:SetAnimState('entity_test_anim', 3001, 0, 'hero_walk')");
        Assert.Equal("true", Eval("set"));
        // GetAnimName takes the group before the id, the reverse of SetAnimState.
        Assert.Equal("hero_walk", Eval("EntityManager:GetAnimName('entity_test_anim', 0, 3001)"));
        // The list holds the entry from the loaded row and the one just set.
        Assert.Equal("0 1 hero_idle 0 3001 hero_walk", Eval("table.concat({EntityManager:GetAnimList('entity_test_anim')}, ' ')"));
    }

    [Fact]
    public void DestroyingAnEntityTwiceWarnsTheSecondTimeAndTheOthersGoOn()
    {
        Battle();
        // The avatar is kept before the destroy so its state can be checked afterwards.
        Transform avatar = Get(2).Avatar.transform;
        var logged = new List<string>();
        Application.LogCallback log = (text, stack, type) => { if (text.Contains("DestoryEntity")) logged.Add(type + " " + text); };
        Application.logMessageReceived += log;
        try
        {
            GameStart.Do("EntityManager:DestoryEntity(red)");
            Assert.Null(Get(2));
            // Either Unity has destroyed the avatar or it is inactive.
            Assert.False(avatar != null && avatar.gameObject.activeInHierarchy);
            // The first destroy logs nothing.
            Assert.Empty(logged);
            GameStart.Do("EntityManager:DestoryEntity(red)");
        }
        finally { Application.logMessageReceived -= log; }
        // The second destroy logs exactly one warning with red's id.
        Assert.Equal(new[] { "Warning GameLog:   Entity::DestoryEntity entit(2) is not in usings" }, logged);
        // Blue can still finish a move afterwards, so the remaining entities keep updating.
        GameStart.Do("arrived = false; blue:MoveTo(0, 0, -8, 0, function() arrived = true end)");
        Assert.True(RunUntil(() => Eval("arrived") == "true", 60));
        EndBattle();
    }

    [Fact]
    public void AFailingMoveCallbackIsReportedAndLeavesTheStackAsItWas()
    {
        Battle();
        // The top is read after Battle so only the failing callback could change it.
        int top = GameStart.Lua.GetTop();
        var errors = new List<string>();
        Application.LogCallback log = (text, stack, type) => { if (type == LogType.Error) errors.Add(text); };
        Application.logMessageReceived += log;
        try
        {
            // The error raised in the callback is logged as an Error and not raised back through
            // Do.
            GameStart.Do("blue:MoveTo(0, 0, -8, 0, function() error('no way') end)");
            Assert.True(RunUntil(() => errors.Count > 0, 60));
        }
        finally { Application.logMessageReceived -= log; }
        Assert.Contains("no way", errors[0]);
        // The stack top is the same as before, so nothing from the failed call is left on it.
        Assert.Equal(top, GameStart.Lua.GetTop());
        EndBattle();
    }

    [Fact]
    public void AnEmptySlotInTheEntityListDoesNotStopTheOthers()
    {
        Battle();
        // A null slot is added to the live entity list while blue moves.
        EntityManager.Instance.Usings.Add(null);
        try
        {
            GameStart.Do("arrived = false; blue:MoveTo(0, 0, -8, 0, function() arrived = true end)");
            Assert.True(RunUntil(() => Eval("arrived") == "true", 60));
        }
        finally { EntityManager.Instance.Usings.Remove(null); }
        EndBattle();
    }

    [Fact]
    public void CommandsReachLuaAndLuasCommandsReachTheListeners()
    {
        Start();
        // Lua's side: a plain ExcuteCommand
        GameStart.Do("got = nil; function CommandManager:ExcuteCommand(cmd, ...) got = table.concat({cmd, ...}, ' ') end");
        // The C# call reaches Lua as the numeric command type FF_TimeOUT followed by 1 and 7.
        EntityManager.Instance.OnFFTimeOut(1, 7);
        Assert.Equal((int)ECmdType.FF_TimeOUT + " 1 7", Eval("got"));

        var heard = new List<string>();
        // A C# listener registers for commands Lua sends back; it is cleared in finally so later
        // tests don't hear it.
        Assert.True(LuaCommandManager.Instance.AddMessageListener((cmd, a, b) => heard.Add(cmd + " " + a + " " + b)));
        try { GameStart.Do("CommandManager:RecieveCommand(1, 10, 20)"); }
        finally { LuaCommandManager.Instance.ClearAllMessageListeners(); }
        Assert.Equal(new[] { "1 10 20" }, heard);
    }

    [Fact]
    public void QueriesAnswerWithLuasValuesAndLeaveTheStackAsTheyFoundIt()
    {
        Start();
        // The Lua answers return the camp first, so asking for camp 2 yields 2, 2, 3, ... 7.
        // GetSpecPlayerEntityIDByCamp is set to nil to see how a missing function is answered.
        GameStart.Do(@"function CommandManager:GetEntityIdsByCamp(camp) return camp, 2, 3, 4, 5, 6, 7 end
            function CommandManager:GetEntityHP(id) return id * 10 end
            function CommandManager:GetEntityName(id) return 'hero' .. id end
            function CommandManager:GetAccountInfo() return '127.0.0.1:9000', 42, 'hero', 'pw', 7, 30, 3, 5 end
            function CommandManager:GetGameInfo() return '1.0', '2.0', '3.0' end
            CommandManager.GetSpecPlayerEntityIDByCamp = nil");
        UniLua.ILuaState lua = GameStart.Lua;
        int top = lua.GetTop();
        LuaCommandManager cm = LuaCommandManager.Instance;
        Assert.Equal(new[] { 2, 2, 3, 4, 5, 6, 7 }, cm.Call_GetEntityIdsByCamp(2));
        Assert.Equal(30, cm.Call_GetEntityHP(3));
        Assert.Equal("hero3", cm.Call_GetEntityName(3));
        // The eight user values arrive in order; userId and roleId come back as long, the rest as
        // int or string.
        NetLog.UserInfo user = cm.Call_GetUserInfo();
        Assert.Equal(new object[] { "127.0.0.1:9000", 42L, "hero", "pw", 7L, 30, 3, 5 },
            new object[] { user.serverAddr, user.userId, user.userName, user.password, user.roleId, user.level, user.serverId, user.channelId });
        Assert.Equal("3.0", cm.Call_GetGameInfo().assetVersion);
        // With the Lua function set to nil, -1 comes back.
        Assert.Equal(-1, cm.Call_GetSpecPlayerEntityIDByCamp(1));
        // All the calls together leave the stack top where it was.
        Assert.Equal(top, lua.GetTop());
    }

    [Fact]
    public void WidgetClicksAndReleasedRenderTexturesAreReportedToLua()
    {
        Start();
        Engine.CALTENO.CALTENOWidget button = new GameObject("cmd_button").AddComponent<Engine.CALTENO.CALTENOWidget>();
        button.transform.position = new Vector3(1, 2, 3);
        GameObject texture = new GameObject("cmd_texture");
        texture.AddComponent<UITexture>();
        Engine.CALTENO.CALTENOTexture tex = texture.AddComponent<Engine.CALTENO.CALTENOTexture>();
        // PushThis and SetGlobal expose both objects to the chunk under their names.
        button.PushThis();
        GameStart.Lua.SetGlobal("cmd_button");
        tex.PushThis();
        GameStart.Lua.SetGlobal("cmd_texture");
        // OnButtonClick records whether the widget is cmd_button and its position (1, 2, 3).
        // ReleaseRt records whether the released texture is the one shown and then passes it on to
        // ReleaseLuaRT.
        GameStart.Do(@"said = {}
            function CommandManager:OnButtonClick(widget, t, x, y, z) said[#said + 1] = string.format('%s %g %g %g', tostring(widget == cmd_button), x, y, z) end
            RtManager = {}
            function RtManager:ReleaseRt(rt) said[#said + 1] = tostring(rt == shown); LuaCameraManager:ReleaseLuaRT(rt) end
            cmd_button:SetClick(function() said[#said + 1] = 'click' end)
            cmd_button:DoClick()
            shown = LuaCameraManager:GetLuaRT(cmd_button, 0, 0, 0, 0, 0, 0, 1, 0, 64, 64)
            cmd_texture:SetTexture(shown)");
        // Deactivating the texture's object is what has the render texture released to Lua's
        // ReleaseRt.
        texture.SetActive(false);
        // OnButtonClick runs before the widget's own click function, and the release happens last.
        Assert.Equal("true 1 2 3 | click | true", Eval("table.concat(said, ' | ')"));
        UnityEngine.Object.Destroy(button.gameObject);
        UnityEngine.Object.Destroy(texture);
    }
}
