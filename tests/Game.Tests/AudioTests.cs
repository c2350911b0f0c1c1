/*
 * Exercises game audio through the Lua LuaAudioManager API. Each test first resets playback and
 * the sound and music switches with Start, then issues Lua calls through GameStart.Do and advances
 * frames with EngineHost.Step or GameStart.Frames. Results are read back as Eval text or from the
 * AudioSource of the AudioPlayer on a channel. The Lua state and AudioManager are shared statics,
 * so Start clears whatever earlier tests left playing or switched off.
 */
using System;
using System.Collections.Generic;
using Engine.Audio;
using UnityEngine;
using Xunit;

public class AudioTests
{
    // the started program with the data packs installed
    static void Start()
    {
        GameStart.Lua.GetTop();
        GameStart.Do("LuaAudioManager:StopAll(); LuaAudioManager:SetSoundOn(true); LuaAudioManager:SetMusicOn(true)");
    }

    static bool Playing(string name)
    {
        // Eval returns the Lua result as text, so anything but the string true, including nil or
        // an error message, counts as not playing.
        return GameStart.Eval("LuaAudioManager:IsPlaying('" + name + "')") == "true";
    }

    static bool FramesUntil(Func<bool> done)
    {
        // Steps at most 100 frames and then checks once more, so a condition met by the last step
        // still passes; false means it never held within 100 frames.
        for (int i = 0; i < 100 && !done(); i++) EngineHost.Step();
        return done();
    }

    static AudioSource Channel(int channel)
    {
        // Passing true includes inactive players; the first whose GetChanel matches wins, and null
        // comes back when none does, so callers then fail on .clip or .volume.
        foreach (AudioPlayer p in AudioManager.Instance.GetComponentsInChildren<AudioPlayer>(true))
            if (p.GetChanel == channel) return p.GetComponent<AudioSource>();
        return null;
    }

    [Fact]
    public void LuaPlaysLoopingMusicOnChannelAndOneShotSoundOnAutoChannel()
    {
        Start();
        GameStart.Do("LuaAudioManager:PlayMusic_C('bgm_main', true, 0, 0); LuaAudioManager:PlaySound_C('ui_click', false, -1)");
        Assert.True(FramesUntil(() => Playing("bgm_main") && Playing("ui_click")));
        Assert.Equal("bgm_main", Channel(0).clip.name);
        Assert.True(Channel(0).loop);

        GameStart.Frames(20);
        Assert.False(Playing("ui_click"));
        Assert.True(Playing("bgm_main"));
    }

    [Fact]
    public void PauseMusicMutesChannelUntilReplayAndStopsEndIt()
    {
        Start();
        GameStart.Do("LuaAudioManager:PlayMusic_C('bgm_main', true, 0, 0)");
        Assert.True(FramesUntil(() => Playing("bgm_main")));

        GameStart.Do("LuaAudioManager:PauseMusic(0)");
        // Pausing is expected to mute the channel to volume 0 rather than stop it, and replaying
        // to bring it back to 1.
        Assert.Equal(0, Channel(0).volume);
        GameStart.Do("LuaAudioManager:RePlayMusic(0)");
        Assert.Equal(1, Channel(0).volume);

        GameStart.Do("LuaAudioManager:StopChannel(0)");
        Assert.False(Playing("bgm_main"));

        GameStart.Do("LuaAudioManager:PlayMusic_C('bgm_main', true, 0, 0); LuaAudioManager:PlaySound_C('ui_click', true, 0)");
        Assert.True(FramesUntil(() => Playing("bgm_main") && Playing("ui_click")));
        GameStart.Do("LuaAudioManager:StopAll()");
        Assert.False(Playing("bgm_main") || Playing("ui_click"));
    }

    [Fact]
    public void SoundOffPlaysNoSound()
    {
        Start();
        GameStart.Do("LuaAudioManager:SetSoundOn(false); LuaAudioManager:PlaySound_C('ui_click', false, -1)");
        Assert.Equal("false", GameStart.Eval("LuaAudioManager:GetSoundOn()"));
        GameStart.Frames(5);
        Assert.False(Playing("ui_click"));
    }

    [Fact]
    public void UnknownClipIsReportedAndPlaysNothing()
    {
        Start();
        var logs = GameStart.Logged(() => { GameStart.Do("LuaAudioManager:PlaySound_C('no_such_clip', false, -1)"); GameStart.Frames(5); });
        Assert.Contains(logs, l => l.Contains("Load Audio faild,Res = no_such_clip"));
        Assert.False(Playing("no_such_clip"));
    }
}
