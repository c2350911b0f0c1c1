/*
 * Lets Lua scripts drive the shared AudioManager. ManualRegister binds each script-visible name to
 * a static callback. Each callback reads its arguments from the Lua stack starting at index 2,
 * calls AudioManager.Instance, and pushes a boolean only for the query functions. No state is kept
 * here. The two play functions fall back to channel -1 when no numeric channel is given.
 */
using Engine.Audio;
using UniLua;

public class LuaAudioManager : LuaSingleton<LuaAudioManager>
{
    protected override void ManualRegister()
    {
        // Base registration runs first. Each AddFunction then binds the Lua-side name on the left
        // to a static callback, so changing a string here breaks any script that calls the old
        // name.
        base.ManualRegister();
        AddFunction("PlayMusic_C", Lua_PlayMusic);
        AddFunction("PlaySound_C", Lua_PlaySound);
        AddFunction("Stop", Lua_Stop);
        AddFunction("StopChannel", Lua_StopChannel);
        AddFunction("StopAll", Lua_StopAll);
        AddFunction("IsPlaying", Lua_IsPlaying);
        AddFunction("RePlayMusic", Lua_RePlayMusic);
        AddFunction("PauseMusic", Lua_PauseMusic);
        AddFunction("ReplaySound", Lua_RePlaySound);
        AddFunction("PauseSound", Lua_PauseSound);
        AddFunction("SetSoundOn", Lua_SetSoundOn);
        AddFunction("GetSoundOn", Lua_GetSoundOn);
        AddFunction("SetMusicOn", Lua_SetMusicOn);
        AddFunction("GetMusicOn", Lua_GetMusicOn);
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_PlayMusic(System.IntPtr nPtr)
    {
        // Index 1 is skipped and arguments start at 2. Under standard Lua conversion a missing
        // loop reads as false and a missing delay as 0.
        string name = _Lua.ToString(2);
        bool loop = _Lua.ToBoolean(3);
        float delay = (float)_Lua.ToNumber(4);
        int channelID = -1;
        // The channel is optional. PlayMusic_C("bgm", true, 0) leaves channelID at -1, while a
        // fifth numeric argument of 3.9 is truncated to 3.
        if (_Lua.Type(5) == LuaType.LUA_TNUMBER)
        {
            channelID = (int)_Lua.ToNumber(5);
        }
        AudioManager.Instance.PlayMusic(name, loop, delay, channelID);
        // Returning 0 tells Lua that no results were pushed.
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_PlaySound(System.IntPtr nPtr)
    {
        string name = _Lua.ToString(2);
        bool loop = _Lua.ToBoolean(3);
        float delay = (float)_Lua.ToNumber(4);
        // Uses the same argument layout and the same -1 channel default as Lua_PlayMusic, but
        // calls PlaySound.
        int channelID = -1;
        if (_Lua.Type(5) == LuaType.LUA_TNUMBER)
        {
            channelID = (int)_Lua.ToNumber(5);
        }
        AudioManager.Instance.PlaySound(name, loop, delay, channelID);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_Stop(System.IntPtr nPtr)
    {
        string name = _Lua.ToString(2);
        AudioManager.Instance.Stop(name);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_StopChannel(System.IntPtr nPtr)
    {
        // The cast truncates toward zero, and a missing or non-number argument reads as channel 0,
        // not the -1 default used by the play functions.
        int channelID = (int)_Lua.ToNumber(2);
        AudioManager.Instance.StopChannel(channelID);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_StopAll(System.IntPtr nPtr)
    {
        AudioManager.Instance.StopAll();
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_IsPlaying(System.IntPtr nPtr)
    {
        string name = _Lua.ToString(2);
        bool flag = AudioManager.Instance.IsPlaying(name);
        // The pushed boolean is the single result that the return value of 1 announces to Lua.
        _Lua.PushBoolean(flag);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_RePlayMusic(System.IntPtr nPtr)
    {
        int channelID = (int)_Lua.ToNumber(2);
        AudioManager.Instance.RePlayMusic(channelID);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_PauseMusic(System.IntPtr nPtr)
    {
        int channelID = (int)_Lua.ToNumber(2);
        AudioManager.Instance.PauseMusic(channelID);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_RePlaySound(System.IntPtr nPtr)
    {
        int channelID = (int)_Lua.ToNumber(2);
        AudioManager.Instance.RePlaySound(channelID);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_PauseSound(System.IntPtr nPtr)
    {
        int channelID = (int)_Lua.ToNumber(2);
        AudioManager.Instance.PauseSound(channelID);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_SetSoundOn(System.IntPtr nPtr)
    {
        // Lua truthiness applies, so any value other than nil or false turns sound on; passing 0
        // still enables it.
        bool flag = _Lua.ToBoolean(2);
        AudioManager.Instance.SoundOn = flag;
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_GetSoundOn(System.IntPtr nPtr)
    {
        _Lua.PushBoolean(AudioManager.Instance.SoundOn);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_SetMusicOn(System.IntPtr nPtr)
    {
        // Same truthiness rule as SetSoundOn: a missing argument reads as false and turns music
        // off.
        bool flag = _Lua.ToBoolean(2);
        AudioManager.Instance.MusicOn = flag; 
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_GetMusicOn(System.IntPtr nPtr)
    {
        _Lua.PushBoolean(AudioManager.Instance.MusicOn);
        return 1;
    }
}
