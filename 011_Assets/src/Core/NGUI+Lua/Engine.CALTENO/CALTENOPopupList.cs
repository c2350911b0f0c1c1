/*
 * Exposes to Lua the UIPopupList found on this object in OnAwake, giving the selected value as a
 * string and the selected index as an integer.
 */
using UnityEngine;
using UniLua;
using System;

namespace Engine.CALTENO
{
    public class CALTENOPopupList : CALTENOWidget
    {
        private UIPopupList pl;

        protected override void ManualUnRegister()
        {
            base.ManualUnRegister();
        }

        protected override void ManualRegister()
        {
            base.ManualRegister();
            this.AddFunction("GetCurValue", Lua_GGetCurValue);
            this.AddFunction("GetCurSelectIndex", Lua_GetCurSelectIndex);
        }
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_GGetCurValue(IntPtr l)
        {
            CALTENOPopupList self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOPopupList;
            // When the widget or its popup list is missing, nil is pushed so Lua still receives
            // exactly one result.
            if (self == null || self.pl == null)
            {
                LuaObject._Lua.PushNil();
                return 1;
            }
            LuaObject._Lua.PushString(self.pl.value);
            return 1;
        }
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_GetCurSelectIndex(IntPtr l)
        {
            CALTENOPopupList self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOPopupList;
            if (self == null || self.pl == null)
            {
                LuaObject._Lua.PushNil();
                return 1;
            }
            // Lua receives the popup list's index property unchanged, as an integer.
            LuaObject._Lua.PushInteger(self.pl.index);
            return 1;
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            // Looked up only on this object, not its children; a missing list is logged, and both
            // getters then return nil.
            pl = base.GetComponent<UIPopupList>();
            if (pl == null)
            {
                Debug.Log("not find UIPopupList~~~~");
            }
        }
    }
}
