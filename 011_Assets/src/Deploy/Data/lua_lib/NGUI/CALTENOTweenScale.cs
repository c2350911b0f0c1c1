/*
 * Exposes an NGUI TweenScale on the same GameObject to Lua. OnAwake caches the tween and
 * subscribes Finished to its finish event, ManualRegister publishes the Lua names, and each Lua_*
 * function takes the wrapped object from stack slot 1. A Lua function given to AddFinishedEvent is
 * held as a registry reference in _tweenUrl2, and Finished calls it on completion;
 * ManualUnRegister releases it. PlayTween does not rewind, so scripts call SetResetToBeginning
 * first when they need a restart from the from scale.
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
    public class CALTENOTweenScale : CALTENOWidget
    {
        /// <summary>
        /// Cached in OnAwake and used by every Lua-facing function here except AddFinishedEvent.
        /// </summary>
        protected TweenScale _tweenscal;
        /// <summary>
        /// Registry key of the Lua finish callback; 0 means none is bound.
        /// </summary>
        private int _tweenUrl2 = 0;
        protected override void OnAwake()
        {
            base.OnAwake();

            _tweenscal = transform.GetComponent<TweenScale>();

            if (_tweenscal == null)
            {
                Debug.LogWarning("The Gird have not found Component TweenScale..");
            }

            // Subscribed once, so the Lua callback can be replaced later without touching this
            // NGUI event list.
            EventDelegate.Add(_tweenscal.onFinished, Finished);
        }

        protected override void ManualUnRegister()
        {
            // Releases the callback reference before the base teardown.
            LuaObject.UnBind(ref _tweenUrl2);
            base.ManualUnRegister();
        }

        protected override void ManualRegister()
        {
            base.ManualRegister();
            AddFunction("PlayTween", Lua_PlayTween);        // int PlayTween()
            // Both scale setters take three numbers, used as x, y and z.
            AddFunction("SetFromScale", Lua_SetStartToCurrentValue);  // int SetFromScale(float x, float y, float z)
            AddFunction("SetEndScale", Lua_SetEndToCurrentValue);      // int SetEndScale(float x, float y, float z)
            AddFunction("SetTweenStyle", Lua_SetTweenStyle);  // int SetTweenStyle(int num)
            AddFunction("SetTweenDuration", Lua_SetTweenDuration); // int SetTweenDuration(float num)
            AddFunction("AddFinishedEvent", Lua_AddFinishedEvent); // int AddFinishedEvent(Function func)
            // SetResetToBeginning takes no arguments and only rewinds the tween.
            AddFunction("SetResetToBeginning", Lua_SetResetToBeginning); // int SetResetToBeginning()
        }

        /// <summary>
        /// With a callback bound, it fetches the Lua function from the registry and runs it under
        /// PCall with no arguments or results. An error message is logged and popped so the stack
        /// stays balanced.
        /// </summary>
        public void Finished()
        {
            if ((_tweenscal != null) && (_tweenUrl2 != 0))
            {
                var ls = LibCore.GetLuaContex().Lua;
                ls.RawGetI(LuaDef.LUA_REGISTRYINDEX, _tweenUrl2);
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
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenScale;

            if (self == null)
            {
                return 0;
            }

            // Releasing the previous reference first keeps at most one callback; nil or any
            // non-function simply clears it.
            if (self._tweenUrl2 != 0)
            {
                LuaObject._Lua.L_Unref(LuaDef.LUA_REGISTRYINDEX, self._tweenUrl2);
                self._tweenUrl2 = 0;
            }

            if (LuaObject._Lua.Type(2) == LuaType.LUA_TFUNCTION)
            {
                // Duplicated because L_Ref pops the top of the stack. The key it returns replaces
                // the released one.
                LuaObject._Lua.PushValue(2);
                self._tweenUrl2 = LuaObject._Lua.L_Ref(LuaDef.LUA_REGISTRYINDEX);
            }

            return 0;
        }

        /// <summary>
        /// Lua_PlayTween().
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="l">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_PlayTween(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenScale;

            if ( self == null )
            {
                return 0;
            }

            // Plays forward from the tween's current factor, not from the start.
            self._tweenscal.PlayForward();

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
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenScale;

            if ( self == null )
            {
                return 0;
            }
 
            var vec2d = Vector3.zero;
            // Arguments 2 to 4 must be numbers. For example, SetEndScale(2, 2, 1) makes the tween
            // end at scale (2, 2, 1).
            vec2d.x = (float)LuaObject._Lua.L_CheckNumber(2);
            vec2d.y = (float)LuaObject._Lua.L_CheckNumber(3);
            vec2d.z = (float)LuaObject._Lua.L_CheckNumber(4);

            self._tweenscal.to = vec2d;

            return 0;
        }

        /// <summary>
        /// Lua_SetResetToBeginning().
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="l">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_SetResetToBeginning(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenScale;

            if ( self == null )
            {
                return 0;
            }

            // Rewinds the tween to its from scale without enabling or disabling it.
            self._tweenscal.ResetToBeginning();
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
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenScale;

            if ( self == null )
            {
                return 0;
            }
 
            var vec2d = Vector3.zero;
            // The from scale is built the same way, from arguments 2 to 4.
            vec2d.x = (float)LuaObject._Lua.L_CheckNumber(2);
            vec2d.y = (float)LuaObject._Lua.L_CheckNumber(3);
            vec2d.z = (float)LuaObject._Lua.L_CheckNumber(4);

            self._tweenscal.from = vec2d;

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
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenScale;

            if ( self == null )
            {
                return 0;
            }
 
            var num = (float)LuaObject._Lua.L_CheckNumber(2);
            // Float duration, so fractional values such as 0.3 are kept.
            self._tweenscal.duration = num;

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
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenScale;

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
        /// SetTweenStyle(int n).
        /// </summary>
        /// <param name="n">N.</param>
        private void SetTweenStyle(int n)
        {
            // 1 gives Once, 2 gives Loop, and every other value gives PingPong.
            if (n == 1)
            {
                _tweenscal.style = TweenScale.Style.Once;
            }
            else if( n == 2 )
            {
                _tweenscal.style = TweenScale.Style.Loop;
            }
            else
            {
                _tweenscal.style = TweenScale.Style.PingPong;
            }
        }

        /// <summary>
        /// Only forwards to the base; the callback reference is released in ManualUnRegister.
        /// </summary>
        public override void UnrefLua()
        {
            base.UnrefLua();
        }
    }
}
