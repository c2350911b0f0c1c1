/*
 * Exposes an NGUI TweenAlpha component on the same GameObject to Lua scripts. OnAwake caches the
 * tween and hooks its finish event to Finished, and ManualRegister publishes the Lua_* functions
 * under the names scripts call. Each Lua_* function reads the wrapped object from stack slot 1 and
 * its arguments from the slots after it. A Lua function passed to EndEvent is kept as a registry
 * reference in _tweenEnd, and Finished calls it each time the tween reports completion.
 * ManualUnRegister releases that reference when the Lua binding is torn down.
 */
using System;
using UnityEngine;
using Engine.Utility;
using UniLua;

namespace Engine.CALTENO
{
    /// <summary>
    /// CALTENO TweenAlpha.
    /// </summary>
    public class CALTENOTweenAlpha : CALTENOWidget
    {
        /// <summary>
        /// Cached in OnAwake and used by the Lua-facing play, stop and setter functions, so OnAwake
        /// must run before Lua calls any of them.
        /// </summary>
        protected TweenAlpha _tweenAlpha;
        /// <summary>
        /// Registry reference of the finish callback.
        /// </summary>
        private int _tweenEnd = 0;
        /// <summary>
        /// Raises the awake event.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();
            // Only this GameObject is searched, not its children; when no TweenAlpha is there, a
            // warning is logged.
            _tweenAlpha = transform.GetComponent<TweenAlpha>();
            if (_tweenAlpha == null)
            {
                Debug.LogWarning("The Gird have not found Component TweenAlpha..");
            }
            // Finished is subscribed once per awake. Whether Lua code then runs is decided at
            // finish time by _tweenEnd, so binding or replacing a callback never touches this NGUI
            // event list.
            EventDelegate.Add(_tweenAlpha.onFinished, Finished);
        }

        /// <summary>
        /// Releases the stored Lua callback reference before the base teardown. The field is passed
        /// by ref so the helper can update it.
        /// </summary>
        protected override void ManualUnRegister()
        {
            LuaObject.UnBind(ref _tweenEnd);
            base.ManualUnRegister();
        }

        /// <summary>
        /// lua_register.
        /// </summary>
        protected override void ManualRegister()
        {
            // Base registration runs first, then these names are added. The trailing comments give
            // the Lua-side signatures, which leave out the receiving object that always arrives as
            // argument 1.
            base.ManualRegister();
            AddFunction("PlayTween", Lua_PlayTween);        // int PlayTween()
            AddFunction("PlayAllTween", Lua_PlayAllTween);  // int PlayAllTween()
            // SetStyle, SetDuration and SetDelay truncate their number to int before use, while
            // SetStart and SetEnd keep it as a float.
            AddFunction("SetStyle", Lua_SetStyle);          // int SetStyle(int num)
            AddFunction("SetDuration", Lua_SetDuration);    // int SetDuration(int num)
            AddFunction("SetDelay", Lua_SetDelay);          // int SetDelay(int num)
            AddFunction("SetStart", Lua_SetStart);          // int SetStart(float num)
            AddFunction("SetEnd", Lua_SetEnd);              // int SetEnd(float num)
            AddFunction("EndEvent", Lua_EndEvent);          // int EndEvent(Function func)
            AddFunction("StopPlay", Lua_StopPlay);          // int StopPlay()
            AddFunction("ResetToBegin",Lua_ResetToBegin);  // int ResetToBegin()
        }

        /// <summary>
        /// Runs from the tween's finish event. With a callback bound, it pushes the Lua function
        /// from the registry and calls it under PCall with no arguments and no results, so a Lua
        /// error is caught. The error message left on the stack is logged and then popped to keep
        /// the stack balanced. A zero key means nothing is bound, so nothing runs.
        /// </summary>
        private void Finished()
        {
            if (_tweenAlpha == null || _tweenEnd == 0)
            {
                return;
            }

            var ls = LibCore.GetLuaContex().Lua;
            ls.RawGetI(LuaDef.LUA_REGISTRYINDEX, _tweenEnd);
            if (ls.PCall(0, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogWarning(ls.ToString(-1));
                ls.Pop(1);
            }
        }

        /// <summary>
        /// Lua_EndEvent(params Function[] func).
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="l">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_EndEvent(IntPtr l)
        {
            // Argument 1 is the wrapped object; any other value makes the cast null and the call
            // returns without effect. Every Lua_* function returns 0, meaning it pushes no results
            // back to Lua.
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenAlpha;

            if (self == null)
            {
                return 0;
            }

            // The previous callback is released first, so at most one is held. Calling EndEvent
            // with nil or a non-function therefore just clears the callback.
            if (self._tweenEnd != 0)
            {
                LuaObject._Lua.L_Unref(LuaDef.LUA_REGISTRYINDEX, self._tweenEnd);
                self._tweenEnd = 0;
            }

            if (LuaObject._Lua.Type(2) == LuaType.LUA_TFUNCTION)
            {
                // L_Ref pops the top of the stack, so the function is copied there first and
                // argument 2 stays in its slot. The returned key is what Finished later looks up.
                LuaObject._Lua.PushValue(2);
                self._tweenEnd = LuaObject._Lua.L_Ref(LuaDef.LUA_REGISTRYINDEX);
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
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenAlpha;

            if ( self == null )
            {
                return 0;
            }

            // Collects every UITweener on this GameObject, not only the alpha tween, so a position
            // or scale tween beside it restarts too. Each one is rewound and then played forward;
            // an empty array skips the loop.
            UITweener[] ts = self.gameObject.GetComponents<UITweener>();
            if (ts.Length > 0)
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
        /// Lua_PlayTween().
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="l">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_PlayTween(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenAlpha;

            if ( self == null )
            {
                return 0;
            }

            // Rewinding first makes every PlayTween start from the from value, even when the tween
            // was midway or already finished.
            self._tweenAlpha.ResetToBeginning();
            self._tweenAlpha.PlayForward();

            return 0;
        }

        /// <summary>
        /// Lua_ResetToBegin().
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="l">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_ResetToBegin(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenAlpha;

            if ( self == null )
            {
                return 0;
            }

            // Does nothing when OnAwake found no TweenAlpha.
            if (self._tweenAlpha != null)
            {
                self._tweenAlpha.ResetToBeginning();
            }

            return 0;
        }

        /// <summary>
        /// Lua_SetDelay(int num).
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="l">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_SetDelay(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenAlpha;

            if ( self == null )
            {
                return 0;
            }

            // L_CheckNumber raises a Lua error when argument 2 is not a number. The cast to int
            // truncates toward zero, so a delay of 1.8 from Lua becomes 1 and 0.5 becomes 0.
            var num = (int)LuaObject._Lua.L_CheckNumber(2); 
            self._tweenAlpha.delay = num;

            return 0;
        }

        /// <summary>
        /// Lua_SetDuration(int num).
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="l">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_SetDuration(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenAlpha;

            if ( self == null )
            {
                return 0;
            }
 
            // Same truncation as SetDelay, so 2.5 becomes a duration of 2, which is then applied
            // through SetDuration.
            var num = (int)LuaObject._Lua.L_CheckNumber(2); 
            self.SetDuration(num);

            return 0;
        }

        /// <summary>
        /// Lua_SetEnd(float num).
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="l">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_SetEnd(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenAlpha;

            if ( self == null )
            {
                return 0;
            }
 
            // The value stays a float, so a fractional alpha such as 0.25 is kept; it becomes the
            // tween's to value.
            var num = (float)LuaObject._Lua.L_CheckNumber(2); 
            self._tweenAlpha.to = num;

            return 0;
        }

        /// <summary>
        /// Lua_SetStart(float num).
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="l">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_SetStart(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenAlpha;

            if ( self == null )
            {
                return 0;
            }
 
            // Kept as a float and stored as the alpha the tween starts from.
            var num = (float)LuaObject._Lua.L_CheckNumber(2); 
            self._tweenAlpha.from = num;

            return 0;
        }

        /// <summary>
        /// Lua_SetStyle(int num).
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="l">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_SetStyle(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenAlpha;

            if ( self == null )
            {
                return 0;
            }
 
            // Truncated to int before the style lookup, so 2.7 selects style 2, which is Loop.
            var num = (int)LuaObject._Lua.L_CheckNumber(2); 
            self.SetStyle(num);

            return 0;
        }

        /// <summary>
        /// Lua_StopPlay().
        /// </summary>
        /// <returns>The new line.</returns>
        /// <param name="l">lua_State.</param>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_StopPlay(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOTweenAlpha;

            if ( self == null )
            {
                return 0;
            }

            // Rewinds and then disables the component, so it stops updating and is left at its
            // start state rather than where it was interrupted.
            self._tweenAlpha.ResetToBeginning();
            self._tweenAlpha.enabled = false;

            return 0;
        }

        /// <summary>
        /// SetDuration(int num).
        /// </summary>
        /// <param name="num">Number.</param>
        private void SetDuration(int num)
        {
            // The int widens to the float duration without loss, but the Lua caller's fraction has
            // already been dropped.
            _tweenAlpha.duration = num;
        }

        /// <summary>
        /// SetStyle(int num).
        /// </summary>
        /// <param name="num">Number.</param>
        private void SetStyle(int num)
        {
            // Maps 1 to Once, 2 to Loop and 3 to PingPong; any other number, such as 0 or 4,
            // leaves the current style unchanged.
            if (num == 1)
            {
                _tweenAlpha.style = TweenAlpha.Style.Once;
            }
            else if(num == 2) 
            {
                _tweenAlpha.style = TweenAlpha.Style.Loop;
            }
            else if(num == 3)
            {
                 _tweenAlpha.style = TweenAlpha.Style.PingPong;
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
