/*
 * Turns a label into a countdown driven from Lua. SetCountDownTime and SetCountDownTime_Two set
 * the remaining time in milliseconds and restart the clock. They can also store a finish callback
 * (argument 3) and a formatting callback (argument 4) as registry references. OnUpdate subtracts
 * the real elapsed time each frame, and UpdateTimeText renders hours, minutes and seconds, either
 * through the formatting callback or a built-in format with an optional prefix. When time runs out
 * the finish callback runs once and the countdown stops; StopCountDown stops it without calling
 * the callback.
 */
using System;
using UContext = UniLua.LuaAPI;
namespace Engine.CALTENO
{
    public class CALTENOTimeLabel : CALTENOLabel
    {
        private const int LUA_REGISTRYINDEX = -10000;

        /// <summary>
        /// Remaining time in milliseconds; the countdown advances only while this is above 0.
        /// </summary>
        double _dwTimeLen;
        /// <summary>
        /// Set once the countdown has finished or been stopped; it keeps the finish callback from
        /// firing again.
        /// </summary>
        bool _isComplate;
        /// <summary>
        /// Registry references of the finish callback and the formatting callback; 0 means none.
        /// </summary>
        int _pfuncCDTimeOver;
        int _pfuncfmt;
        /// <summary>
        /// Optional text placed in front of the built-in time format.
        /// </summary>
        string mPreLabel;
        /// <summary>
        /// realtimeSinceStartup at the last update, so the countdown follows real time rather than
        /// scaled game time.
        /// </summary>
        private float _lastInterval;
        /// <summary>
        /// Chooses the built-in format: true drops the hours field when hours are 0, and false
        /// shows hours whenever they are 0 or more.
        /// </summary>
        private bool _isTime_Two = true;
        /// <summary>
        /// Does nothing unless _isComplate is already set. It zeroes the time so OnUpdate stops
        /// calling UpdateTimeText, then runs the finish callback with no arguments.
        /// </summary>
        private void ComplateCallBackFunc()
        {
            if (_isComplate)
            {
                _dwTimeLen = 0;
                if (_pfuncCDTimeOver != 0)
                {
                    var l = LibCore.GetLuaContex().Lua;
                    l.RawGetI(LUA_REGISTRYINDEX, _pfuncCDTimeOver);
                    UniLua.ThreadStatus status = l.PCall(0, 0, 0);
                    if (status != UniLua.ThreadStatus.LUA_OK)
                    {
                        UnityEngine.Debug.LogWarning(l.ToString(-1));
                        l.Pop(1);
                    }
                }
            }
        }

        public CALTENOTimeLabel()
        { }

        protected override void ManualRegister()
        {
            base.ManualRegister();
            AddFunction("SetCountDownTime", Lua_SetCountDownTime);
            AddFunction("SetCountDownTime_Two", Lua_SetCountDownTime_Two);
            AddFunction("SetPreLabel", Lua_SetPreLabel);
            AddFunction("StopCountDown", Lua_StopCountDown);
        }

        protected override void ManualUnRegister()
        {
           
            ReleasePFunc();
            base.ManualUnRegister();
        }

        [UniLua.MonoPInvokeCallbackAttribute(typeof(UContext.lua_CFunction))]
        static int Lua_StopCountDown(IntPtr l)
        {
            CALTENOTimeLabel tar = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOTimeLabel;
            if (tar == null)
            {
                return 0;
            }

            tar._dwTimeLen = 0;
            tar._isComplate = true;

            return 0;
        }

        [UniLua.MonoPInvokeCallbackAttribute(typeof(UContext.lua_CFunction))]
        static int Lua_SetPreLabel(IntPtr l)
        {
            CALTENOTimeLabel tar = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOTimeLabel;
            if (tar == null)
            {
                return 0;
            }

            tar.mPreLabel = LuaObject._Lua.L_CheckString(2);

            return 0;
        }

        [UniLua.MonoPInvokeCallbackAttribute(typeof(UContext.lua_CFunction))]
        static int Lua_SetCountDownTime(IntPtr l)
        {
            CALTENOTimeLabel tar = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOTimeLabel;
            if (tar == null)
            {
                return 0;
            }
            // Argument 2 is the duration in milliseconds. For example, 90500 first shows "01:31",
            // because 90.5 s rounds up to 91 s.
            tar._dwTimeLen = LuaObject._Lua.L_CheckNumber(2);
            tar._isComplate = false;
            // Restarting the clock here keeps the first OnUpdate from subtracting time that passed
            // before this call.
            tar._lastInterval = UnityEngine.Time.realtimeSinceStartup;
            tar._isTime_Two = true;

            // Both old callbacks are released even when the new call leaves them out, so arguments
            // 3 and 4 must be passed again on every restart.
            tar.ReleasePFunc();
            if (LuaObject._Lua.Type(3) == UniLua.LuaType.Function)
            {
                LuaObject._Lua.PushValue(3);
                if (tar._pfuncCDTimeOver > 0)
                {
                    LuaObject._Lua.L_Unref(LUA_REGISTRYINDEX, tar._pfuncCDTimeOver);
                    tar._pfuncCDTimeOver = 0;
                }
                tar._pfuncCDTimeOver = LuaObject._Lua.L_Ref(LUA_REGISTRYINDEX);
            }
            if (LuaObject._Lua.Type(4) == UniLua.LuaType.Function)
            {
                LuaObject._Lua.PushValue(4);
                if (tar._pfuncfmt > 0)
                {
                    LuaObject._Lua.L_Unref(LUA_REGISTRYINDEX, tar._pfuncfmt);
                    tar._pfuncfmt = 0;
                }
                tar._pfuncfmt = LuaObject._Lua.L_Ref(LUA_REGISTRYINDEX);
            }

            return 0;
        }

        /// <summary>
        /// Works like Lua_SetCountDownTime except that it selects the format that keeps the hours
        /// field even at zero hours.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UContext.lua_CFunction))]
        static int Lua_SetCountDownTime_Two(IntPtr l)
        {
            CALTENOTimeLabel tar = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOTimeLabel;
            if (tar == null)
            {
                return 0;
            }
            tar._dwTimeLen = LuaObject._Lua.L_CheckNumber(2);
            tar._isComplate = false;
            tar._lastInterval = UnityEngine.Time.realtimeSinceStartup;
            tar._isTime_Two = false;

            tar.ReleasePFunc();
            if (LuaObject._Lua.Type(3) == UniLua.LuaType.Function)
            {
                LuaObject._Lua.PushValue(3);
                if (tar._pfuncCDTimeOver > 0)
                {
                    LuaObject._Lua.L_Unref(LUA_REGISTRYINDEX, tar._pfuncCDTimeOver);
                    tar._pfuncCDTimeOver = 0;
                }
                tar._pfuncCDTimeOver = LuaObject._Lua.L_Ref(LUA_REGISTRYINDEX);
            }
            if (LuaObject._Lua.Type(4) == UniLua.LuaType.Function)
            {
                LuaObject._Lua.PushValue(4);
                if (tar._pfuncfmt > 0)
                {
                    LuaObject._Lua.L_Unref(LUA_REGISTRYINDEX, tar._pfuncfmt);
                    tar._pfuncfmt = 0;
                }
                tar._pfuncfmt = LuaObject._Lua.L_Ref(LUA_REGISTRYINDEX);
            }

            return 0;
        }

        /// <summary>
        /// Used both when a new countdown is set and in ManualUnRegister.
        /// </summary>
        private void ReleasePFunc()
        {
            var lua = LibCore.GetLuaContex().Lua;
            if (_pfuncCDTimeOver > 0)
            {
                lua.L_Unref(LUA_REGISTRYINDEX, _pfuncCDTimeOver);
                _pfuncCDTimeOver = 0;
            }
            if (_pfuncfmt > 0)
            {
                lua.L_Unref(LUA_REGISTRYINDEX, _pfuncfmt);
                _pfuncfmt = 0;
            }
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            if (_dwTimeLen> 0)
            {
                if (_label == null)
                {
                    _label = GetComponent<UILabel>();
                }

                float now = UnityEngine.Time.realtimeSinceStartup;
                float elapse = (now - _lastInterval);
                _lastInterval = now;

                // Example: 0.016 s between frames takes 16 ms off the remaining time.
                _dwTimeLen -= elapse * 1000;
                UpdateTimeText(_dwTimeLen);

            }
        }

        private void UpdateTimeText(double dwtime)
        {
            // The first time the remaining time reaches 0 or below, the countdown is marked
            // complete and the callback fires instead of drawing. ComplateCallBackFunc sets the
            // time to 0 so updates stop.
            if (dwtime <= 0 && !_isComplate)
            {
                _isComplate = true;
                ComplateCallBackFunc();
                return;//backfunc is setting 0
            }

            int nsec = 0;
            int nmin = 0;
            int nhour = 0;
            // Rounds up to whole seconds. For example, 3661001 ms gives 3662 s, which splits into
            // 1 hour, 1 minute and 2 seconds.
            float sec = UnityEngine.Mathf.Ceil((float)dwtime / 1000.0f);
            nhour = (int)(sec / 3600);
            nmin = (int)((sec - nhour * 3600) / 60);
            nsec = (int)(sec - nhour * 3600 - nmin * 60);

            if (_label == null)
            {
                _label = gameObject.GetComponent<UILabel>();
                if (_label == null)
                {
                    return;
                }
            }

            // A formatting callback receives hours, minutes and seconds and returns the label
            // text. If it raises an error, the built-in format below is used instead.
            if(_pfuncfmt!=0)
            {
                var l = LibCore.GetLuaContex().Lua;
                l.RawGetI(LUA_REGISTRYINDEX, _pfuncfmt);
                l.PushNumber(nhour);
                l.PushNumber(nmin);
                l.PushNumber(nsec);
                UniLua.ThreadStatus status = l.PCall(3, 1, 0);
                if (status != UniLua.ThreadStatus.LUA_OK)
                {
                    UnityEngine.Debug.LogWarning(l.ToString(-1));
                    l.Pop(1);
                }
                else
                {
                    // The returned value is read as a string and popped before the label is set.
                    string info= l.L_CheckString(-1);
                    l.Pop(1);
                    _label.text = info;
                    return;
                }
            }


            string text = null;


            if (_isTime_Two == true)
            {
                if (nhour > 0)
                {
                    // Examples: 125 s gives "02:05", and 3662 s gives "01:01:02".
                    text = string.Format("{0:00}:{1:00}:{2:00}", nhour, nmin, nsec);
                }
                else
                {
                    text = string.Format("{0:00}:{1:00}", nmin, nsec);
                }
                if (mPreLabel != null)
                {
                    // The prefix is put in front as it is, e.g. "Left " followed by "02:05".
                    text = string.Format("{0}{1}", mPreLabel, text);
                }
                _label.text = text;
            }
            else
            {
                if (nhour >= 0)
                {
                    text = string.Format("{0:00}:{1:00}:{2:00}", nhour, nmin, nsec);
                }
                else
                {
                    text = string.Format("{0:00}:{1:00}", nmin, nsec);
                }
                if (mPreLabel != null)
                {
                    text = string.Format("{0}{1}", mPreLabel, text);
                }
                _label.text = text;
            }


        }
        
    }
}
