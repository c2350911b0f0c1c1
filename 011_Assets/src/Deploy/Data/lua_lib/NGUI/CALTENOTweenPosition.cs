/*
 * Exposes an NGUI TweenPosition on the same GameObject to Lua. OnAwake caches the tween and
 * subscribes Finished to its finish event, ManualRegister publishes the Lua names, and each Lua_*
 * function takes the wrapped object from stack slot 1. AddFinishedEvent stores a Lua function as a
 * registry reference in _tweenUrl, and RemoveFinishedEvent and ManualUnRegister release it.
 * Finished calls the stored function whenever the tween completes. The remaining functions play,
 * stop, toggle or reconfigure the tween's from and to positions, duration and style.
 */
using System;
using UnityEngine;
using Engine.Utility;
using UniLua;

namespace Engine.CALTENO
{
    /// <summary>
    /// CALTENO tween.創建一個接近 物件 的 tween類。
    /// </summary>
    public class CALTENOTweenPosition : CALTENOWidget
    {
        /// <summary>
        /// Set in OnAwake; the Lua functions rely on it, so OnAwake must run before Lua uses this
        /// object.
        /// </summary>
        protected TweenPosition _tweenPos;
        /// <summary>
        /// Registry key of the Lua finish callback; 0 means none is bound.
        /// </summary>
        private int _tweenUrl= 0;
        protected override void OnAwake()
        {
            base.OnAwake();

            _tweenPos = transform.GetComponent<TweenPosition>();

            if (_tweenPos == null)
            {
                Debug.LogWarning("The Gird have not found Component TweenPosition..");
            }

            // Finished is added once here. Whether Lua code runs is decided later by _tweenUrl, so
            // adding or removing a callback never changes the NGUI event list.
            EventDelegate.Add(_tweenPos.onFinished, Finished);
        }

        protected override void ManualUnRegister()
        {
            // Releases the finish callback reference before the base teardown.
            LuaObject.UnBind(ref _tweenUrl);
            base.ManualUnRegister();
        }

        protected override void ManualRegister()
        {
            base.ManualRegister();
            // PlayTween takes a flag: a truthy value plays forward, while false or nil plays in
            // reverse.
            AddFunction("PlayTween", Lua_PlayTween);        // int PlayTween(bool b)
            AddFunction("PlayAllTween", Lua_PlayAllTween);  // int PlayAllTween()
            // The Lua name StopTween maps to Lua_ShopTween.
            AddFunction("StopTween", Lua_ShopTween);         // int StopTween()
            AddFunction("ToggleTween", Lua_ToggleTween);    // int ToggleTween()
            // SetStartPosition and SetEndPosition take three numbers, used as x, y and z.
            AddFunction("SetStartPosition", Lua_SetStartToCurrentValue);  // int SetStartPosition(float x, float y, float z)
            AddFunction("SetEndPosition", Lua_SetEndToCurrentValue);      // int SetEndPosition(float x, float y, float z)
            AddFunction("SetTweenStyle", Lua_SetTweenStyle);  // int SetTweenStyle(int num)
            AddFunction("SetTweenDuration", Lua_SetTweenDuration); // int SetTweenDuration(float num)
            AddFunction("AddFinishedEvent", Lua_AddFinishedEvent); // int AddFinishedEvent(Function func)
            AddFunction("RemoveFinishedEvent", Lua_RemoveFinishedEvent); // int RemoveFinishedEvent()
        }

        /// <summary>
        /// Called by the tween's finish event. With a callback bound, it fetches the function from
        /// the registry and runs it under PCall with no arguments or results. Any error message is
        /// logged and popped, so the Lua stack ends as it started.
        /// </summary>
        public void Finished()
        {
            if ( (_tweenPos != null) && (_tweenUrl != 0) )
            {
                var ls = LibCore.GetLuaContex().Lua;
                ls.RawGetI(LuaDef.LUA_REGISTRYINDEX, _tweenUrl);
                if (ls.PCall(0, 0, 0) != ThreadStatus.LUA_OK)
                {
                    Debug.LogWarning(ls.ToString(-1));
                    ls.Pop(1);
                }
            }
        }

        /// <summary>
        /// Lua_AddFinishedEvent(params Function[] func).
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="l">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_AddFinishedEvent(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenPosition;

            if (self == null)
            {
                return 0;
            }

            // Releasing the old reference first keeps at most one callback, and a non-function
            // argument 2 leaves none bound.
            if (self._tweenUrl != 0)
            {
                LuaObject._Lua.L_Unref(LuaDef.LUA_REGISTRYINDEX, self._tweenUrl);
                self._tweenUrl = 0;
            }

            if (LuaObject._Lua.Type(2) == LuaType.LUA_TFUNCTION)
            {
                // L_Ref pops the stack top, so argument 2 is duplicated first and stays in its
                // slot.
                LuaObject._Lua.PushValue(2);
                self._tweenUrl = LuaObject._Lua.L_Ref(LuaDef.LUA_REGISTRYINDEX);
            }

            return 0;
        }

        /// <summary>
        /// Lua_PlayAllTween().
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="l">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_PlayAllTween(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenPosition;

            if ( self == null )
            {
                return 0;
            }

            // Every UITweener on this GameObject is rewound and played forward, not only the
            // position tween; with no tweeners nothing happens.
            UITweener[] ts = self.gameObject.GetComponents<UITweener>();
            if ( ts.Length > 0)
            {
                for (int i = 0; i < ts.Length; i++)
                {
                    ts[i].ResetToBeginning();
                    ts[i].Play(true);
                }
            }

            return 0;
        }

        /// <summary>
        /// Lua_PlayTween(bool b).
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="l">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_PlayTween(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenPosition;

            if ( self == null )
            {
                return 0;
            }

            // Lua truthiness applies: only false and nil count as false. So PlayTween(0) plays
            // forward, and PlayTween() with no argument plays in reverse.
            var b = LibCore.GetLuaContex().Lua.ToBoolean(2);

            if (self._tweenPos != null)
            {
                // Rewinds and re-enables before choosing a direction, so a tween disabled by
                // StopTween plays again from its start.
                self._tweenPos.ResetToBeginning();
                self._tweenPos.enabled = true;
                if (b)
                {
                    self._tweenPos.PlayForward();
                }
                else
                {
                    self._tweenPos.PlayReverse();
                }
            }

            return 0;
        }

        /// <summary>
        /// Lua_RemoveFinishedEvent().
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="l">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_RemoveFinishedEvent(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenPosition;

            if (self == null)
            {
                return 0;
            }

            // Same release as in AddFinishedEvent, but no new function is bound; with nothing
            // bound it does nothing.
            var ls = LibCore.GetLuaContex().Lua;
            if (self._tweenUrl != 0)
            {
                ls.L_Unref(LuaDef.LUA_REGISTRYINDEX, self._tweenUrl);
                self._tweenUrl = 0;
            }

            return 0;
        }

        /// <summary>
        /// Lua_SetEndToCurrentValue(KKTween self).
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="l">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_SetEndToCurrentValue(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenPosition;

            if ( self == null )
            {
                return 0;
            }

            var vec2d = Vector3.zero;
            // Arguments 2 to 4 must each be numbers, or L_CheckNumber raises a Lua error. For
            // example, SetEndPosition(0, 120, 0) makes the tween end at position (0, 120, 0).
            vec2d.x = (float)LuaObject._Lua.L_CheckNumber(2);
            vec2d.y = (float)LuaObject._Lua.L_CheckNumber(3);
            vec2d.z = (float)LuaObject._Lua.L_CheckNumber(4);

            self._tweenPos.to = vec2d;

            return 0;
        }

        /// <summary>
        /// Lua_SetStartToCurrentValue(KKTween self).
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="l">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_SetStartToCurrentValue(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenPosition;

            if ( self == null )
            {
                return 0;
            }

            var vec2d = Vector3.zero;
            // Builds the from position the same way, from arguments 2 to 4.
            vec2d.x = (float)LuaObject._Lua.L_CheckNumber(2);
            vec2d.y = (float)LuaObject._Lua.L_CheckNumber(3);
            vec2d.z = (float)LuaObject._Lua.L_CheckNumber(4);

            self._tweenPos.from = vec2d;

            return 0;
        }

        /// <summary>
        /// Lua_SetTweenDuration(float num).
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="l">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_SetTweenDuration(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenPosition;

            if ( self == null )
            {
                return 0;
            }

            float num = (float)LuaObject._Lua.L_CheckNumber(2);
            // Kept as a float here, so a duration of 0.25 stays 0.25.
            self._tweenPos.duration = num;

            return 0;
        }

        /// <summary>
        /// Lua_SetTweenStyle(int n).
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="l">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_SetTweenStyle(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenPosition;

            if ( self == null )
            {
                return 0;
            }

            // Read as an integer and mapped to a style in SetTweenStyle.
            int num = LuaObject._Lua.L_CheckInteger(2);
            self.SetTweenStyle(num);

            return 0;
        }

        /// <summary>
        /// Lua_ShopTween(tab_self).
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="l">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_ShopTween(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenPosition;

            if ( self == null )
            {
                return 0;
            }

            // Rewinds and then disables the component, so the tween stops updating at its start
            // state.
            self._tweenPos.ResetToBeginning();
            self._tweenPos.enabled = false;
            return 0;
        }

        /// <summary>
        /// Lua_ToggleTween(tab_self).
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="l">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_ToggleTween(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenPosition;

            if ( self == null )
            {
                return 0;
            }

            // NGUI's Toggle reverses the current play direction and keeps the tween running.
            self._tweenPos.Toggle();
            return 0;
        }

        /// <summary>
        /// SetTweenStyle(int n).
        /// </summary>
        /// <param name="n">N.</param>
        private void SetTweenStyle(int n)
        {
            // 1 selects Once, 2 selects Loop, and every other value, including 0 and 3, selects
            // PingPong.
            if (n == 1)
            {
                _tweenPos.style = TweenPosition.Style.Once;
            }
            else if( n == 2 )
            {
                _tweenPos.style = TweenPosition.Style.Loop;
            }
            else
            {
                _tweenPos.style = TweenPosition.Style.PingPong;
            }
        }

        /// <summary>
        /// Only forwards to the base; the callback reference is released in ManualUnRegister or
        /// RemoveFinishedEvent.
        /// </summary>
        public override void UnrefLua()
        {
            base.UnrefLua();
        }
    }
}
