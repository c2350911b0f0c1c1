/*
 * Exposes the UITweener that GetComponent returns for this GameObject to Lua, so one wrapper can
 * drive an alpha, position, scale or other NGUI tween. OnAwake caches that tween. The finish hook
 * is attached only when Lua calls SetTweenOnFinish, which binds the given function into
 * pfnTweenFinish and points the tween's finish event at Finished. The other functions toggle the
 * cached tween, rewind it, play it forward or backward, or stop it.
 */
using System;
using UnityEngine;
using Engine.Utility;
using UniLua;

namespace Engine.CALTENO
{
    public class CALTENOTweener : CALTENOWidget
    {
        /// <summary>
        /// Set in OnAwake; when the GameObject holds several tweeners, only this one is driven.
        /// </summary>
        UITweener ts;

        /// <summary>
        /// Registry key of the Lua finish callback; Finished treats 0 or a negative value as
        /// unbound.
        /// </summary>
        private int pfnTweenFinish = 0;
        
        /// <summary>
        /// Raises the awake event.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();
            ts = GetComponent<UITweener>();
        }

        protected override void ManualUnRegister()
        {
            // Releases the finish callback reference before the base teardown.
            LuaObject.UnBind(ref pfnTweenFinish);
            base.ManualUnRegister();
        }

        /// <summary>
        /// lua_register.
        /// </summary>
        protected override void ManualRegister()
        {
            base.ManualRegister();

            AddFunction("Toggle", Lua_Toggle);
            AddFunction("Reset", Lua_Reset);
            AddFunction("Play", Lua_Play);
            AddFunction("StopPlay", Lua_TweenToEnd);
            AddFunction("SetTweenOnFinish", Lua_SetTweenOnFinish);
            AddFunction("PlayReverse", Lua_PlayReverse);
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_SetTweenOnFinish(IntPtr L)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOTweener;

            if ( self == null )
            {
                return 0;
            }

            // The previous callback is released before binding. A non-function argument 2 returns
            // right after that release, without touching the tween's finish event.
            LuaObject.UnBind(ref self.pfnTweenFinish);
            if ( LuaObject._Lua.Type(2) == LuaType.LUA_TFUNCTION )
            {
                LuaObject.Bind(ref self.pfnTweenFinish, 2);
            }
            else
            {
                return 0;
            }

            // The lambda reads pfnTweenFinish at finish time, so a later rebind changes which Lua
            // function runs without hooking the tween again.
            self.ts.SetOnFinished(() => 
            { 
                self.Finished();
            });

            return 0;
        }

        void Finished()
        {
            // A key at or below 0 means nothing is bound.
            if (pfnTweenFinish <= 0)
            {
                return;
            }

            var ls = LibCore.GetLuaContex().Lua;
            // Fetched and run under PCall with no arguments and no results; any error message is
            // logged and popped so the Lua stack stays balanced.
            ls.RawGetI(LuaDef.LUA_REGISTRYINDEX, pfnTweenFinish);
            if (ls.PCall(0, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogWarning(ls.ToString(-1));
                ls.Pop(1);
            }
        }

        /// <summary>
        /// Lua_TweenToEnd(  ).
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="L">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_TweenToEnd(IntPtr L)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOTweener;

            if ( self == null )
            {
                return 0;
            }

            // Registered as StopPlay: it rewinds to the start, then disables the component so it
            // stops updating.
            self.ts.ResetToBeginning();
            self.ts.enabled = false;

            return 0;
        }

        /// <summary>
        /// Lua_Play().
        /// </summary>
        /// <param name="L">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_Play(IntPtr L)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOTweener;

            if ( self == null )
            {
                return 0;
            }

            // Plays forward from the current factor without rewinding; scripts call Reset first
            // for a restart.
            self.ts.PlayForward();
            return 0;
        }

        /// <summary>
        /// Lua_Reset().
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="L">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_Reset(IntPtr L)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOTweener;

            if ( self == null )
            {
                return 0;
            }

            self.ts.ResetToBeginning();
            return 0;
        }

        /// <summary>
        /// Lua_Toggle(nil).
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="l">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_Toggle(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOTweener;

            if ( self == null )
            {
                return 0;
            }
  
            // Reverses the tween's current direction.
            self.ts.Toggle();
            return 0;
        }

        /// <summary>
        /// Lua_PlayReverse(nil).
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="l">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_PlayReverse(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOTweener;

            if ( self == null )
            {
                return 0;
            }
  
            // Plays backward from the current factor toward the from value.
            self.ts.PlayReverse();
            return 0;
        }   
    }
}
