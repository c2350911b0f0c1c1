/*
 * Plays a preloaded Lua cut-scene frame by frame and checks which commands reach Lua and when.
 * xUnit builds a new instance for each test, so the constructor resets cmds and done, replaces
 * CommandManager:ExcuteCommand with a recorder, and waits for the preload. Each test then calls
 * Play and advances time with Seconds. It compares the recorded list with the three expected
 * commands and counts end callbacks through done.
 */
using System.Collections.Generic;
using Game.CameraCT;
using UnityEngine;
using Xunit;

// Cut-scenes from Lua (LuaScenarioManager): the shipped sequence seq_show (scenario.ab) plays over time; its events go
// through the adapters and reach Lua's ExcuteCommand, which answers a created monster with its instance id (100 + mark).
public class ScenarioTests
{
    public ScenarioTests()
    {
        Assert.True(GameStart.RunUntil(() => GameStart.LuaTrue("CommandManager ~= nil")));
        // Each command is recorded as its arguments joined by spaces; for command 1 the recorder
        // skips the first argument, takes the second as mark and answers with 100 + mark.
        GameStart.Do(@"LuaCameraManager:Init(); LuaCameraManager:SetLocation(0, 2, -5, 0, 0, 0)
            cmds = {}; done = 0; preloaded = false
            function CommandManager:ExcuteCommand(cmd, ...)
                cmds[#cmds + 1] = table.concat({cmd, ...}, ' ')
                if cmd == 1 then local _, mark = ...; self:RecieveCommand(1, mark, 100 + mark) end
            end
            LuaScenarioManager:PreloadSequencer('seq_show', function() preloaded = true end)");
        Assert.True(GameStart.RunUntil(() => GameStart.LuaTrue("preloaded")));
    }

    /// <summary>
    /// Create is command 1 with mark 1, so Lua answers with 101, the id that appears as the second
    /// field of Walk.
    /// </summary>
    const string Text = "5 1001 2", Create = "1 3001 1 0 0 -1", Walk = "14 101 2 0 3 90 1.5";

    static void Play()
    {
        GameStart.Do("LuaScenarioManager:PlaySequencer('seq_show', function() done = done + 1 end)");
    }

    // frames for s seconds of the sequence (it starts at once, being preloaded)
    static void Seconds(float s)
    {
        // Divides by the fixed step and rounds to whole frames; checks at 0.75 s and 1.25 s fall
        // between events, with only Text sent at the first and Create added by the second.
        GameStart.Frames(Mathf.RoundToInt(s / EngineHost.FixedStep));
    }

    static string Cmds { get { return GameStart.Eval("table.concat(cmds, ',')"); } }
    static string Done { get { return GameStart.Eval("done"); } }

    [Fact]
    public void TheSequencesEventsReachLuaInTimeSuspendHoldsItAndItsEndCallsBack()
    {
        Play();
        Seconds(0.75f);
        Assert.Equal(Text, Cmds);
        Seconds(0.5f);
        Assert.Equal(Text + "," + Create, Cmds);
        // While the sequence is suspended, three seconds pass with no new command.
        GameStart.Do("LuaScenarioManager:SuspendSequencer()");
        Seconds(3);
        Assert.Equal(Text + "," + Create, Cmds);
        GameStart.Do("LuaScenarioManager:ResumeSequencer()");
        Seconds(1);
        Assert.Equal(Text + "," + Create + "," + Walk, Cmds);
        // The end callback has not fired one second after resuming; it fires within the next two,
        // and the camera then sits at the sequence's final pose.
        Assert.Equal("0", Done);
        Seconds(2);
        Assert.Equal("1", Done);
        Transform cam = CameraManager.Instance.Main.transform;
        Assert.True((cam.position - new Vector3(4, 3, -6)).magnitude < 1e-3f, cam.position.ToString());
        Assert.True(Quaternion.Angle(cam.rotation, Quaternion.Euler(15, -30, 0)) < 0.1f);
    }

    [Fact]
    public void EndStopsItEarlyAndCallsBackAndAReplayCreatesItsMonsterAgain()
    {
        Play();
        Seconds(1.25f);
        // EndSequencer calls back at once, and the commands still due are never sent.
        GameStart.Do("LuaScenarioManager:EndSequencer()");
        Assert.Equal("1", Done);
        Seconds(3);
        Assert.Equal(Text + "," + Create, Cmds);
        // The recorder keeps appending, so the replay adds Text and Create again and runs on to
        // Walk; done counts both endings.
        Play();
        Seconds(4.25f);
        Assert.Equal(Text + "," + Create + "," + Text + "," + Create + "," + Walk, Cmds);
        Assert.Equal("2", Done);
    }

    [Fact]
    public void AMissingSequenceIsReportedAndCallsBack()
    {
        // Errors logged while playing a missing sequence are collected; the play must still call
        // back and send no command.
        var errors = GameStart.Logged(() =>
        {
            GameStart.Do("LuaScenarioManager:PlaySequencer('seq_none', function() done = done + 1 end)");
            Assert.True(GameStart.RunUntil(() => Done == "1"));
        }, LogType.Error);
        Assert.Contains("ScenarioManager: no sequence seq_none", errors);
        Assert.Equal("", Cmds);
    }
}
