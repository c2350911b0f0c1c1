/*
 * Exposes a UIToggle and a UIToggledObjects on the same GameObject to Lua. Scripts can set whether
 * the toggle starts active, set its current value, and add other widgets' GameObjects to the
 * toggled objects' activate list. Both components are fetched once in OnAwake and then used by the
 * Lua functions.
 */
using System;
using UnityEngine;
using UContext = UniLua.LuaAPI;
namespace Engine.CALTENO
{
    public class CALTENOToggleSet : CALTENOWidget
    {
        protected UIToggle _uitoggle;
        protected UIToggledObjects _uitoggleobjects;

        protected override void OnAwake()
        {
            base.OnAwake();
            _uitoggle = GetComponent<UIToggle>();
            _uitoggleobjects=GetComponent<UIToggledObjects>();
        }

        protected override void ManualRegister()
        {
            base.ManualRegister();
            AddFunction("SetToggleStart", Lua_SetToggleStart);
            AddFunction("SetToggleObjects", Lua_SetToggleObjects);
            AddFunction("SetToggleValue", Lua_SetValue);
        }


        [UniLua.MonoPInvokeCallbackAttribute(typeof(UContext.lua_CFunction))]
        private static int Lua_SetToggleObjects(IntPtr l)
        {
            CALTENOToggleSet Widget = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOToggleSet;
            if (Widget == null)
            {
                return 0;
            }
            // Argument 2 is another widget, and its GameObject is appended to activate. If
            // argument 2 does not resolve to a widget, nothing is added.
            CALTENOWidget tar=CALTENOWidget.GetWidgetFromLua(LuaObject._Lua,2);
            if (tar!= null)
            {
                GameObject obj = tar.gameObject;
                
                Widget._uitoggleobjects.activate.Add(obj);
            }
            return 0;
        }

        [UniLua.MonoPInvokeCallbackAttribute(typeof(UContext.lua_CFunction))]
        private static int Lua_SetToggleStart(IntPtr l)
        {
            CALTENOToggleSet Widget = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOToggleSet;
            if (Widget == null)
            {
                return 0;
            }
            // Uses Lua truthiness: nil and false give false.
            bool bStart=LuaObject._Lua.ToBoolean(2);
            Widget._uitoggle.startsActive = bStart;
            return 0;
        }

        [UniLua.MonoPInvokeCallbackAttribute(typeof(UContext.lua_CFunction))]
        private static int Lua_SetValue(IntPtr l)
        {
            CALTENOToggleSet Widget = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOToggleSet;
            if (Widget == null)
            {
                return 0;
            }
            // Sets the toggle's current state, whereas SetToggleStart sets startsActive.
            bool bStart = LuaObject._Lua.ToBoolean(2);
            Widget._uitoggle.value = bStart;
            return 0;
        }

    }
}
