/*
 * Wraps a UITextList for Lua. "Add" appends a line, clearing the list first if asked, and
 * "ClearInput" empties the list. GetText and SetText read and write the text of the list's
 * textLabel directly. The UITextList is fetched from the same GameObject in OnAwake, and a missing
 * one is only logged.
 */
using System;
using UContext = UniLua.LuaAPI;
namespace Engine.CALTENO
{
    public class CALTENOTextList : CALTENOWidget
    {
        UITextList _txt;

        /// <summary>
        /// With clear true, the old contents are removed before the line is added, so the list ends
        /// up holding only this line.
        /// </summary>
        public void Add(string line, bool clear)
        {
            if (clear)
            {
                _txt.Clear();
            }
            _txt.Add(line);
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            _txt = GetComponent<UITextList>();
            if (_txt == null)
            {
                UnityEngine.Debug.LogWarning("not have ui text list script attach on it.");
            }
        }

        public void ClearInput()
        {
            _txt.Clear();
        }

        protected override void ManualRegister()
        {
            base.ManualRegister();
            AddFunction("Add", Lua_Add);
            AddFunction("ClearInput", Lua_ClearInput);
        }

        public override string GetText()
        {
            return _txt.textLabel.text;
        }

        [UniLua.MonoPInvokeCallbackAttribute(typeof(UContext.lua_CFunction))]
        static int Lua_Add(IntPtr l)
        {
            CALTENOTextList tar = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOTextList;
            if (tar == null)
            {
                return 0;
            }
            string line = LuaObject._Lua.L_CheckString(2);
            // Argument 3 is optional: ToBoolean gives false for nil, so Add(w, "x") appends
            // without clearing.
            bool cle = LuaObject._Lua.ToBoolean(3);

            tar.Add(line,cle);

            return 0;
        }

        [UniLua.MonoPInvokeCallbackAttribute(typeof(UContext.lua_CFunction))]
        static int Lua_ClearInput(IntPtr l)
        {
            CALTENOTextList tar = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOTextList;
            if (tar == null)
            {
                return 0;
            }


            tar.ClearInput();

            return 0;
        }

        public override void SetText(string sz)
        {
            _txt.textLabel.text = sz;
        }
    }
}
