/*
 * Exposes an auto-scrolling widget to Lua through the functions Move, Stop and SetSpeed. Each one
 * takes the widget as Lua argument 1, finds the UIAutoScroll on the same GameObject and caches it
 * in Scroll, then forwards the call. Move also finds a UIWrapContent among the children, caches it
 * and sorts it before the scroll starts.
 */
using System;
using UnityEngine;
using UniLua;

namespace Engine.CALTENO
{
    public class CALTENOAutoScroll : CALTENOWidget
    {
        /// <summary>
        /// If this is null, each Lua call looks it up on this GameObject and keeps the result, so
        /// the lookup happens only until it succeeds.
        /// </summary>
        public UIAutoScroll Scroll;
        /// <summary>
        /// Optional: when no UIWrapContent is found, Move still scrolls, it just skips the sort.
        /// </summary>
        public UIWrapContent Content;

        #region Overides

        /// <summary>
        /// Lua注册
        /// </summary>
        protected override void ManualRegister()
        {
            base.ManualRegister();

            AddFunction("Move", Lua_Move);
            AddFunction("Stop", Lua_Stop);
            AddFunction("SetSpeed", Lua_SetSpeed);
        }

        #endregion Overides

        #region Lua func

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_Move(IntPtr l)
        {
            var c = GetLuaObject(_Lua, 1) as CALTENOAutoScroll;
            if (c == null)
            {
                return 0;
            }
            if (c.Scroll == null)
            {
                c.Scroll = c.GetComponent<UIAutoScroll>();
            }

            // GetComponent gives null when the GameObject has no UIAutoScroll, so the call ends
            // quietly and Lua gets no result and no error.
            if (c.Scroll == null)
            {
                return 0;
            }
            if (c.Content == null)
            {
                c.Content = c.GetComponentInChildren<UIWrapContent>();
            }
            // The children are sorted before every Move, not only the first one.
            if (c.Content != null)
            {
                c.Content.SortAlphabetically();
            }

            // Lua treats nil and false as false, so leaving out argument 2 is the same as passing
            // false.
            bool bForward = _Lua.ToBoolean(2);
            c.Scroll.Move(bForward);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_Stop(IntPtr l)
        {
            var c = GetLuaObject(_Lua, 1) as CALTENOAutoScroll;
            if (c == null)
            {
                return 0;
            }
            if (c.Scroll == null)
            {
                c.Scroll = c.GetComponent<UIAutoScroll>();
            }
            if (c.Scroll == null)
            {
                return 0;
            }
            c.Scroll.Stop();
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_SetSpeed(IntPtr l)
        {
            var c = GetLuaObject(_Lua, 1) as CALTENOAutoScroll;
            if (c == null)
            {
                return 0;
            }
            if (c.Scroll == null)
            {
                c.Scroll = c.GetComponent<UIAutoScroll>();
            }
            if (c.Scroll == null)
            {
                return 0;
            }
            // Lua numbers are doubles, so the speed is narrowed to float.
            c.Scroll.Speed = (float)_Lua.ToNumber(2);
            return 0;
        }

        #endregion Lua func
    }
}
