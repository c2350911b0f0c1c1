/*
 * Binds a UIInput text field to Lua. OnAwake subscribes OnChange to the input's onChange and
 * passes the field's current ValueTxt as its argument. OnChange can filter the text to an
 * account-name character set and write it back, then calls the Lua change callback with the text.
 * OnGUI watches key presses while the field is selected and, through ProcessEvent, routes the Up
 * and Down arrows to their own Lua callbacks. Each of the three callbacks is a registry reference
 * that its setter replaces and ManualUnRegister releases.
 */
using System;
using System.Linq;
using System.Text;
using UContext = UniLua.LuaAPI;
namespace Engine.CALTENO
{
    public class CALTENOTextInput : CALTENOWidget
    {
        private const int LUA_REGISTRYINDEX = -10000;

        /// <summary>
        /// Registry references of the Down arrow, change and Up arrow callbacks; 0 means none is
        /// held.
        /// </summary>
        int _pfnDownArrow;
        int _pfnOnChange;
        int _pfnUpArrow;
        UIInput _textInput;
        /// <summary>
        /// When true, OnChange strips every character outside 0-9, a-z, A-Z, '_', '@' and '.'
        /// before passing the text on.
        /// </summary>
        bool bLimitAccount;

        protected override void OnAwake()
        {
            base.OnAwake();
            _textInput = GetComponent<UIInput>();
            if (_textInput == null)
            {
                UnityEngine.Debug.Log("not found UIInput Component.");
            }
            // The delegate names the method OnChange by string and binds its single parameter to
            // the property ValueTxt, so each change passes the field's current value. Renaming
            // either member breaks this binding.
            EventDelegate OntextChange = new EventDelegate(this, "OnChange");
            OntextChange.parameters[0] = new EventDelegate.Parameter(this, "ValueTxt");
            EventDelegate.Add(_textInput.onChange, OntextChange);
        }

        protected override void ManualRegister()
        {
            base.ManualRegister();
            AddFunction("SetFocus", Lua_SetFocus);
            AddFunction("SetSelectAllTextOnFocus", Lua_SetSelectAllTextOnFocus);
            AddFunction("SetDownArrow", Lua_SetDownArrow);
            AddFunction("SetUpArrow", Lua_SetUpArrow);
            AddFunction("SetLimitNum", Lua_SetLimitNum);
            AddFunction("SetLimitAccount", Lua_SetLimitAccount);
            AddFunction("SetText", Lua_SetText);
            AddFunction("SetOnChange", Lua_SetOnChange);
        }

        protected override void ManualUnRegister()
        {
            // References are released only while the object is still registered with Lua
            // (_luaIndex nonzero). Each is set to 0 afterwards so it is not released twice.
            if (_luaIndex != 0)
            {
                var lua = LuaObject._Lua;
                if (_pfnOnChange != 0)
                {
                    lua.L_Unref(LUA_REGISTRYINDEX, _pfnOnChange);
                    _pfnOnChange = 0;
                }
                if (_pfnDownArrow != 0)
                {
                    lua.L_Unref(LUA_REGISTRYINDEX, _pfnDownArrow);
                    _pfnDownArrow = 0;
                }
                if (_pfnUpArrow != 0)
                {
                    lua.L_Unref(LUA_REGISTRYINDEX, _pfnUpArrow);
                    _pfnUpArrow = 0;
                }
            }
            base.ManualUnRegister();
        }

        /// <summary>
        /// Returns an empty string when no UIInput was found.
        /// </summary>
        public override string GetText()
        {
            if (_textInput == null)
            {
                return string.Empty;
            }
            return _textInput.value;
        }
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UContext.lua_CFunction))]
        private static int Lua_SetOnChange(IntPtr l)
        {
            // Replaces the change callback. The old reference is released first, and if argument 2
            // is not a function no callback is left set.
            CALTENOTextInput tar = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOTextInput;
            if (tar == null)
            {
                return 0;
            }

            if (tar._pfnOnChange != 0)
            {
                LuaObject._Lua.L_Unref(LUA_REGISTRYINDEX, tar._pfnOnChange);
                tar._pfnOnChange = 0;
            }
            if (LuaObject._Lua.Type(2) == UniLua.LuaType.Function)
            {
                LuaObject._Lua.PushValue(2);
                tar._pfnOnChange = LuaObject._Lua.L_Ref(LUA_REGISTRYINDEX);
            }

            return 0;
        }

        [UniLua.MonoPInvokeCallbackAttribute(typeof(UContext.lua_CFunction))]
        static int Lua_SetText(IntPtr l)
        {
            CALTENOTextInput tar = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOTextInput;
            if (tar == null)
            {
                return 0;
            }
            // L_CheckString raises a Lua error when argument 2 cannot be read as a string. SetText
            // ignores the value when there is no UIInput.
            string text = LuaObject._Lua.L_CheckString(2);
            tar.SetText(text);

            return 0;
        }



        [UniLua.MonoPInvokeCallbackAttribute(typeof(UContext.lua_CFunction))]
        static int Lua_SetDownArrow(IntPtr l)
        {
            CALTENOTextInput tar = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOTextInput;
            if (tar == null)
            {
                return 0;
            }

            // Same release-then-store pattern as Lua_SetOnChange, here for the Down arrow callback
            // that ProcessEvent runs.
            if (tar._pfnDownArrow != 0)
            {
                LuaObject._Lua.L_Unref(LUA_REGISTRYINDEX, tar._pfnDownArrow);
                tar._pfnDownArrow = 0;
            }
            if (LuaObject._Lua.Type(2) == UniLua.LuaType.Function)
            {
                LuaObject._Lua.PushValue(2);
                tar._pfnDownArrow = LuaObject._Lua.L_Ref(LUA_REGISTRYINDEX);
            }

            return 0;
        }

        [UniLua.MonoPInvokeCallbackAttribute(typeof(UContext.lua_CFunction))]
        static int Lua_SetFocus(IntPtr l)
        {
            CALTENOTextInput tar = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOTextInput;
            if (tar == null)
            {
                return 0;
            }
            // ToBoolean follows Lua truthiness: nil or false clears focus, and any other value
            // sets it.
            bool bFocus = LuaObject._Lua.ToBoolean(2);
           
            if (tar._textInput != null)
            {
                tar._textInput.isSelected = bFocus;
            }
            return 0;
        }

        [UniLua.MonoPInvokeCallbackAttribute(typeof(UContext.lua_CFunction))]
        static int Lua_SetSelectAllTextOnFocus(IntPtr l)
        {
            CALTENOTextInput tar = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOTextInput;
            if (tar == null)
            {
                return 0;
            }
            bool bSelect= LuaObject._Lua.ToBoolean(2);

            if (tar._textInput != null)
            {
                tar._textInput.selectAllTextOnFocus = bSelect;
            }
            return 0;
        }


        [UniLua.MonoPInvokeCallbackAttribute(typeof(UContext.lua_CFunction))]
        static int Lua_SetLimitAccount(IntPtr l)
        {
            CALTENOTextInput tar = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOTextInput;
            if (tar == null)
            {
                return 0;
            }
           
            // Takes effect from the next OnChange; text already in the field is not filtered now.
            tar.bLimitAccount = LuaObject._Lua.ToBoolean(2);
            return 0;
        }

        [UniLua.MonoPInvokeCallbackAttribute(typeof(UContext.lua_CFunction))]
        static int Lua_SetLimitNum(IntPtr l)
        {
            CALTENOTextInput tar = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOTextInput;
            if (tar == null)
            {
                return 0;
            }
            // The integer is handed to characterLimit as given.
            int limitnum = LuaObject._Lua.L_CheckInteger(2);
            tar._textInput.characterLimit = limitnum;
            return 0;
        }

        [UniLua.MonoPInvokeCallbackAttribute(typeof(UContext.lua_CFunction))]
        static int Lua_SetUpArrow(IntPtr l)
        {
            CALTENOTextInput tar = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOTextInput;
            if (tar == null)
            {
                return 0;
            }

            // Same release-then-store pattern, for the Up arrow callback.
            if (tar._pfnUpArrow != 0)
            {
                LuaObject._Lua.L_Unref(LUA_REGISTRYINDEX, tar._pfnUpArrow);
                tar._pfnUpArrow = 0;
            }
            if (LuaObject._Lua.Type(2) == UniLua.LuaType.Function)
            {
                LuaObject._Lua.PushValue(2);
                tar._pfnUpArrow = LuaObject._Lua.L_Ref(LUA_REGISTRYINDEX);
            }


            return 0;
        }

        public void OnChange(string strText)
        {
            if (bLimitAccount)
            {
                var sb = new StringBuilder(strText.Length);
                for (int i = 0; i < strText.Length; i++)
                {
                    char c = strText[i];
                    if (c >= '0' && c <= '9') sb.Append(c);
                    else if (c >= 'a' && c <= 'z') sb.Append(c);
                    else if (c >= 'A' && c <= 'Z') sb.Append(c);
                    else if (c == '_' || c == '@' || c == '.') sb.Append(c);
                }
                strText = sb.ToString();
                // The filtered text replaces the field's content, so the field shows only the
                // allowed characters.
                _textInput.value = strText;
            }


            if (_pfnOnChange != 0)
            {
                var l = LuaObject._Lua;

                // Pushes the function and then the text, and calls it with 1 argument and 0
                // results. An error message is logged and popped.
                l.RawGetI(LUA_REGISTRYINDEX, _pfnOnChange);
                l.PushString(strText);
                UniLua.ThreadStatus status = l.PCall(1, 0, 0);
                if (status != UniLua.ThreadStatus.LUA_OK)
                {
                    UnityEngine.Debug.LogWarning(l.ToString(-1));
                    l.Pop(1);
                }
            }
        }


        /// <summary>
        /// Only KeyDown events that arrive while the field is selected are passed to ProcessEvent.
        /// </summary>
        void OnGUI()
        {

            if (_textInput.isSelected)
            {
                if (UnityEngine.Event.current.rawType == UnityEngine.EventType.KeyDown)
                {
                    ProcessEvent(UnityEngine.Event.current);
                }
            }

        }

        /// <summary>
        /// Returns true only when an Up or Down arrow had a callback to run. Other keys, a missing
        /// callback or a missing UIInput give false.
        /// </summary>
        bool ProcessEvent(UnityEngine.Event ev)
        {
            if (_textInput != null)
            {
                UnityEngine.KeyCode ch = ev.keyCode;
                if (ch == UnityEngine.KeyCode.UpArrow)
                {
                    if (_pfnUpArrow != 0)
                    {
                        var l = LibCore.GetLuaContex().Lua;

                        l.RawGetI(LUA_REGISTRYINDEX, _pfnUpArrow);
                        UniLua.ThreadStatus status = l.PCall(0, 0, 0);
                        if (status != UniLua.ThreadStatus.LUA_OK)
                        {
                            UnityEngine.Debug.LogWarning(l.ToString(-1));
                            l.Pop(1);
                        }
                        return true;
                    }
                }
                else if (ch == UnityEngine.KeyCode.DownArrow)
                {

                    if (_pfnDownArrow != 0)
                    {
                        var l = LuaObject._Lua;

                        l.RawGetI(LUA_REGISTRYINDEX, _pfnDownArrow);
                        UniLua.ThreadStatus status = l.PCall(0, 0, 0);
                        if (status != UniLua.ThreadStatus.LUA_OK)
                        {
                            UnityEngine.Debug.LogWarning(l.ToString(-1));
                            l.Pop(1);
                        }
                        return true;
                    }
                }
            }
            return false;
        }


        public override void SetText(string text)
        {
            if (_textInput != null)
            {
                _textInput.value = text;
            }
        }


        /// <summary>
        /// Read through the delegate binding set up in OnAwake to supply OnChange's argument.
        /// </summary>
        public string ValueTxt
        {
            get
            {
                return _textInput.value;
            }
        }
        
    }
}
