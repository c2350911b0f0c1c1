/*
 * Exposes a UISlider to Lua scripts. OnAwake finds the slider on the same transform and hooks its
 * onChange to onSliderChange. ManualRegister publishes the set, get and change-callback functions.
 * The Lua callback is held as a registry reference in _SliderUrl, with 0 meaning none: setting a
 * new one releases the old one, and ManualUnRegister releases it when the widget leaves Lua. Each
 * slider change calls the stored function with no arguments, and any Lua error is logged as a
 * warning.
 */
using System;
using UContext = UniLua.LuaAPI;
namespace Engine.CALTENO
{
    public class CALTENOSlider : CALTENOWidget
    {
        /// <summary>
        /// Pseudo-index of the Lua registry. Callbacks are stored there by integer reference with
        /// L_Ref, read back with RawGetI and released with L_Unref.
        /// </summary>
        private const int LUA_REGISTRYINDEX = -10000;

        /// <summary>
        /// Registry reference of the Lua change callback; 0 means none is held.
        /// </summary>
        private int _SliderUrl;

        public CALTENOSlider()
        { }

        protected UISlider _uiSlider;

        protected override void OnAwake()
        {
            base.OnAwake();
            _uiSlider = transform.GetComponent<UISlider>();

            if (_uiSlider == null)
            {
                UnityEngine.Debug.LogWarning("The Gird have not found Component UISlider..");
            }
            // Puts onSliderChange on the slider's onChange list so that value changes reach the
            // Lua callback.
            EventDelegate.Add(_uiSlider.onChange, onSliderChange);
        }

        protected override void ManualRegister()
        {
            base.ManualRegister();
            AddFunction("SetSliderValue", Lua_SetSliderValue);
            AddFunction("GetSliderValue", Lua_GetSliderValue);
            AddFunction("AddOnChangeEvent", Lua_AddOnChangeEvent);
        }

        protected override void ManualUnRegister()
        {

            // Releases the reference before the base unregisters so the Lua function is no longer
            // held. Resetting it to 0 stops a later release of the same reference.
            var lua = LibCore.GetLuaContex().Lua;
            if (_SliderUrl != 0)
            {
                lua.L_Unref(LUA_REGISTRYINDEX, _SliderUrl);
                _SliderUrl = 0;
            }

            base.ManualUnRegister();
        }

        [UniLua.MonoPInvokeCallbackAttribute(typeof(UContext.lua_CFunction))]
        private static int Lua_AddOnChangeEvent(IntPtr l)
        {
            // Argument 1 is the widget and argument 2 the callback. A second argument that is not
            // a function, such as nil, just clears the current callback.
            CALTENOSlider tar = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOSlider;
            if (tar == null)
            {
                return 0;
            }

            if (tar._SliderUrl != 0)
            {
                LuaObject._Lua.L_Unref(LUA_REGISTRYINDEX, tar._SliderUrl);
                tar._SliderUrl = 0;
            }
            if (LuaObject._Lua.Type(2) == UniLua.LuaType.Function)
            {
                // L_Ref pops the stack top, so the argument is pushed again first; the returned
                // integer is what onSliderChange reads back.
                LuaObject._Lua.PushValue(2);
                tar._SliderUrl = LuaObject._Lua.L_Ref(LUA_REGISTRYINDEX);
            }

            return 0;
        }

        [UniLua.MonoPInvokeCallbackAttribute(typeof(UContext.lua_CFunction))]
        static int Lua_GetSliderValue(IntPtr l)
        {
            CALTENOSlider tar = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOSlider;
            if (tar == null)
            {
                return 0;
            }
            // Pushes the current slider value as a Lua number and reports one result.
            LuaObject._Lua.PushNumber(tar._uiSlider.value);
            return 1;
        }

        [UniLua.MonoPInvokeCallbackAttribute(typeof(UContext.lua_CFunction))]
        static int Lua_SetSliderValue(IntPtr l)
        {
            CALTENOSlider tar = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOSlider;
            if (tar == null)
            {
                return 0;
            }
            // L_CheckNumber raises a Lua error when argument 2 is not a number.
            float val = (float)LuaObject._Lua.L_CheckNumber(2);
            tar._uiSlider.value = val;

            return 0;
        }

        void onSliderChange()
        {
            // Nothing is called when no callback is held or the slider is missing.
            if (_uiSlider != null && _SliderUrl != 0)
            {
                var l = LibCore.GetLuaContex().Lua;
                l.RawGetI(LUA_REGISTRYINDEX, _SliderUrl);
                // Called with 0 arguments and 0 results. On failure the error message is left on
                // the stack, so it is logged and popped to keep the stack balanced.
                UniLua.ThreadStatus status = l.PCall(0, 0, 0);
                if (status != UniLua.ThreadStatus.LUA_OK)
                {
                    UnityEngine.Debug.LogWarning(l.ToString(-1));
                    l.Pop(1);
                }
            }
        }

      
    }
}
