/*
 * Exposes Unity's PlayerPrefs key-value store to Lua. ManualRegister adds ten named functions to
 * the singleton's table, and each forwards to the matching PlayerPrefs call. Every function that
 * takes a key reads it from stack slot 2 and any value from slot 3; slot 1 is never read. Getters
 * return one value and give a fixed result for an empty key, while setters, deletes and Save
 * return nothing.
 */
using System;
using UnityEngine;
using UniLua;


    /// <summary>
    /// lua接口静态化
    /// </summary>
    public class LuaPlayerPrefs : LuaSingleton<LuaPlayerPrefs>
    {
        /// <summary>
        /// 手动注册函数, 子类可以重写
        /// </summary>
        protected override void ManualRegister()
        {
            base.ManualRegister();

            AddFunction("DeleteAll", Lua_DeleteAll);
            AddFunction("DeleteKey", Lua_DeleteKey);
            AddFunction("GetFloat", Lua_GetFloat);
            AddFunction("GetInt", Lua_GetInt);
            AddFunction("GetString", Lua_GetString);
            AddFunction("HasKey", Lua_HasKey);
            AddFunction("Save", Lua_Save);
            AddFunction("SetFloat", Lua_SetFloat);
            AddFunction("SetInt", Lua_SetInt);
            AddFunction("SetString", Lua_SetString);
        }

        [MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        public static int Lua_DeleteAll(IntPtr nPtr)
        {
            // Removes every stored preference, not just those written from Lua.
            PlayerPrefs.DeleteAll();
            return 0;
        }

        [MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        public static int Lua_DeleteKey(IntPtr nPtr)
        {
            string key = _Lua.L_CheckString(2);
            // An empty key deletes nothing.
            if (string.IsNullOrEmpty(key))
            {
                return 0;
            }

            PlayerPrefs.DeleteKey(key);
            return 0;
        }

        [MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        public static int Lua_GetFloat(IntPtr nPtr)
        {
            string key = _Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(key))
            {
                // An empty key yields 0 without consulting PlayerPrefs.
                _Lua.PushNumber(0);
                return 1;
            }

            // ToNumber gives 0 when slot 3 is absent or not a number, so GetFloat("k") with no
            // default falls back to 0.
            float defVal = (float)_Lua.ToNumber(3);
            defVal = PlayerPrefs.GetFloat(key, defVal);
            _Lua.PushNumber(defVal);

            return 1;
        }

        [MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        public static int Lua_GetInt(IntPtr nPtr)
        {
            string key = _Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(key))
            {
                // Uses the same rules as GetFloat, with integers.
                _Lua.PushInteger(0);
                return 1;
            }

            int defVal = _Lua.ToInteger(3);
            defVal = PlayerPrefs.GetInt(key, defVal);
            _Lua.PushInteger(defVal);

            return 1;
        }

        [MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        public static int Lua_GetString(IntPtr nPtr)
        {
            string key = _Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(key))
            {
                // An empty key returns nil, unlike the numeric getters, which return 0.
                _Lua.PushNil();
                return 1;
            }

            string defVal = _Lua.ToString(3);
            defVal = PlayerPrefs.GetString(key, defVal);
            _Lua.PushString(defVal);
            return 1;
        }

        [MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        public static int Lua_HasKey(IntPtr nPtr)
        {
            string key = _Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(key))
            {
                _Lua.PushBoolean(false);
                return 1;
            }

            _Lua.PushBoolean(PlayerPrefs.HasKey(key));
            return 1;
        }

        [MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        public static int Lua_Save(IntPtr nPtr)
        {
            // Writes pending preferences to storage; the setters below do not call it themselves.
            PlayerPrefs.Save();
            return 0;
        }

        [MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        public static int Lua_SetFloat(IntPtr nPtr)
        {
            // The setters have no empty-key guard; the key and the value are both taken through
            // L_Check calls.
            string key = _Lua.L_CheckString(2);
            float val = (float)_Lua.L_CheckNumber(3);
            PlayerPrefs.SetFloat(key, val);
            return 0;
        }

        [MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        public static int Lua_SetInt(IntPtr nPtr)
        {
            string key = _Lua.L_CheckString(2);
            int val = _Lua.L_CheckInteger(3);
            PlayerPrefs.SetInt(key, val);
            return 0;
        }

        [MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        public static int Lua_SetString(IntPtr nPtr)
        {
            string key = _Lua.L_CheckString(2);
            string val = _Lua.L_CheckString(3);
            PlayerPrefs.SetString(key, val);
            return 0;
        }
    }
