/*
 * Drives an NGUI progress bar from Lua in three modes. SetPercent jumps straight to a value, the
 * tween setters store a target that OnUpdate approaches at v units per second, and AutoIncrease
 * fills toward 1 at a speed derived from a duration. A tween can end by running a C# action, which
 * the callback variant builds to call a Lua function referenced through m_pfnEnd. All writes go
 * through the Value setter, which also hides the foreground at zero. OnAwake must find the
 * UIProgressBar before any Lua call or update touches _slider.
 */
using System;
using UnityEngine;
using UniLua;

namespace Engine.CALTENO
{
    public class CALTENOProgressBar : CALTENOWidget
    {
        private const int RegistryIndex = -10000;

        private UIProgressBar _slider;
        private UISprite _sp;
        private System.Action m_TweenPercentCallback;
        private bool IsAuto;
        private bool IsTween;
        /// <summary>
        /// Upper bound applied to every value coming from Lua before it reaches the setters.
        /// </summary>
        private float intCeil = 100000000;
        private float lastPer;
        /// <summary>
        /// Per-second rate for AutoIncrease; svalue is the tween target and v the tween rate.
        /// </summary>
        private float speed;
        private float svalue;
        /// <summary>
        /// Default tween rate of 0.9 per second, so a move from 0 to 0.9 takes about one second.
        /// </summary>
        public float v = 0.9f;
        private int m_pfnEnd;

        protected override void OnAwake()
        {
            base.OnAwake();
            IsAuto = false;
            _slider = GetComponent<UIProgressBar>();
        }

        protected override void ManualRegister()
        {
            base.ManualRegister();
            this.AddFunction("SetPercent", Lua_SetPercent);
            this.AddFunction("AutoIncrease", Lua_AutoIncrease);
            this.AddFunction("SetTweenPercent", Lua_SetTweenPercent);
            this.AddFunction("SetTweenPercentWithCallback", Lua_SetTweenPercentWithCallback);
            this.AddFunction("ClearCallback",Lua_ClearCallback);
            this.AddFunction("SetTweenSpeed", Lua_SetTweenSpeed);
        }
        protected override void ManualUnRegister()
        {
            // Releases the Lua function bound by SetTweenPercentWithCallback.
            LuaObject.UnBind(ref m_pfnEnd);
            base.ManualUnRegister();
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_AutoIncrease(IntPtr l)
        {
            CALTENOProgressBar self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOProgressBar;
            if (self == null)
            {
                return 0;
            }
            self.IsAuto = true;
            float time = (float)LuaObject._Lua.L_CheckNumber(2);
            // Speed covers the remaining distance in the given seconds: starting from 0.25 with a
            // time of 3, it is 0.75 / 3 = 0.25 per second, so the bar reaches 1 after about 3
            // seconds.
            self.speed = (1 - self._slider.value) / time;
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_SetPercent(IntPtr l)
        {
            CALTENOProgressBar self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOProgressBar;
            if (self == null)
            {
                return 0;
            }
            {
                float val = (float)LuaObject._Lua.L_CheckNumber(2);
                // Only the upper side is clamped here; negative values are handled by the setters.
                if (val > self.intCeil)
                { 
                    val = self.intCeil;
                }
                self.SetPercent(val);
            }
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_ClearCallback(IntPtr l)
        {
            CALTENOProgressBar self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOProgressBar;
            if (self == null)
            {
                return 0;
            }
            // Drops only the pending C# action; the Lua reference in m_pfnEnd stays until it is
            // rebound or released.
            self.m_TweenPercentCallback = null;

            return 0;
        }


        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_SetTweenSpeed(IntPtr l)
        {
            CALTENOProgressBar self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOProgressBar;
            if (self == null)
            {
                return 0;
            }
            float speed = (float)LuaObject._Lua.L_CheckNumber(2);
            self.SetTweenSpeed(speed);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_SetTweenPercentWithCallback(IntPtr l)
        {
            CALTENOProgressBar self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOProgressBar;
            if (self == null)
            {
                return 0;
            }

            {
                float val = (float)LuaObject._Lua.L_CheckNumber(2);
                
                if (val > self.intCeil)
                {
                    val = self.intCeil;
                }

                // Without a function in slot 3, nothing changes and no tween is started.
                if (LuaObject._Lua.Type(3) != LuaType.LUA_TFUNCTION)
                {
                    Debug.LogWarning("Call LuaEntity:Lua_CastSkill Failed." + LuaObject._Lua.Type(3));   //表示调用用没有给进入回调函数
                    return 0;
                }
                LuaObject.Bind(ref self.m_pfnEnd, 3);

                // The lambda reads m_pfnEnd when the tween ends, so it calls whichever function is
                // bound at that moment.
                self.SetTweenPercentWithCallback(val, () => self.CallLuaCallback(self.m_pfnEnd));
            }
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_SetTweenPercent(IntPtr l)
        {
            CALTENOProgressBar self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOProgressBar;
            if (self == null)
            {
                return 0;
            }
            {
                float val = (float)LuaObject._Lua.L_CheckNumber(2);
                if (val > self.intCeil)
                { 
                    val = self.intCeil;
                }
                self.SetTweenPercent(val);
            }
            return 0;
        }
        private void SetPercent(float value)
        {
            if (_slider == null)
            {
                return;
            }
            // Stops any running tween so that OnUpdate does not pull the bar away from this value.
            IsTween = false;
            if (value <= 0)
            {
                value = 0;
            }
            Value = value;

            if (lastPer != value)
            {
                lastPer = value;
            }
        }

        private void SetTweenSpeed(float val)
        {
            // Negative rates become 0, which leaves a running tween unable to move.
            if (val <= 0)
            { 
                val = 0;
            }

            v = val;
        }

        private float Value
        {
            set
            {
                _slider.value = value;
                // At zero or below, the foreground is made invisible; any positive value restores
                // its alpha to 1.
                if (value <= float.Epsilon)
                {
                    _slider.foregroundWidget.alpha = 0;
                }
                else
                {
                    if (_slider.alpha <= 1f)
                    {
                        _slider.foregroundWidget.alpha = 1;
                    }
                }
            }
        }

        private void SetTweenPercent(float value)
        {
            IsTween = true;
            // A negative target snaps the bar to 0 at once; other targets are approached in
            // OnUpdate without being clamped here.
            if (value < 0)
            {
                svalue = 0;
                Value = 0;
            }
            else
            {
                svalue = value;
            }
        }

        private void SetTweenPercentWithCallback(float value,Action callback = null)
        {
            IsTween = true;
            if (value < 0)
            {
                value = 0;
            }
            // Unlike SetTweenPercent, this variant clamps the target into the range 0 to 1.
            if (value > 1)
            {
                value = 1;
            }
            svalue = value;
            m_TweenPercentCallback = callback;
        }

        /// <summary>
        /// Runs the referenced Lua function with no arguments; on error, the message is logged and
        /// popped.
        /// </summary>
        private void CallLuaCallback(int pfnEnded)
        {
            if (pfnEnded != 0)
            {
                ILuaState lua = LibCore.GetLuaContex().Lua;
                lua.RawGetI(RegistryIndex, pfnEnded);
                if (lua.PCall(0, 0, 0) != ThreadStatus.LUA_OK)
                {
                    Debug.LogWarning(lua.ToString(-1));
                    lua.Pop(1);
                }
            }
        }

        public override void Start()
        {
            base.Start();
            if (StaticWidget != null)
            {
                _sp = StaticWidget as UISprite;
                // Treats the static widget as a UISprite and shows it fully filled.
                _sp.fillAmount = 1;
            }
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            if (IsTween)
            {
                if (_slider.value < svalue)
                {
                    // Each frame moves the bar by deltaTime * v: with v = 0.9 at 50 frames per
                    // second a step is 0.018, so rising from 0.2 to 0.5 takes about 17 frames,
                    // with the last step snapping to the target.
                    Value = _slider.value + Time.deltaTime * v;
                    if (_slider.value >= svalue)
                    {
                        Value = svalue;
                        IsTween = false;
                        if (m_TweenPercentCallback != null)
                        {
                            // The action is cleared before it runs so that it fires only once, and
                            // so that it can start a new tween with its own callback without that
                            // callback being wiped.
                            var callback = m_TweenPercentCallback;
                            m_TweenPercentCallback = null;
                            callback();
                        }
                    }
                }
                if (_slider.value > svalue)
                {
                    Value = _slider.value - Time.deltaTime * v;
                    if (_slider.value <= svalue)
                    {
                        Value = svalue;
                        IsTween = false;
                        if (m_TweenPercentCallback != null)
                        {
                            var callback = m_TweenPercentCallback;
                            m_TweenPercentCallback = null;
                            callback();
                        }
                    }
                }

                // Also ends tweens whose target already equals the current value, which would
                // otherwise never fire their callback; after a snap above, the callback is already
                // null, so it does not fire twice.
                if (_slider.value == svalue)
                {
                    Value = svalue;
                    IsTween = false;
                    if (m_TweenPercentCallback != null)
                    {
                        var callback = m_TweenPercentCallback;
                        m_TweenPercentCallback = null;
                        callback();
                    }
                }
            }
            // Runs independently of the tween, so both can move the bar in the same frame; it
            // stops once the bar reaches 1.
            if (IsAuto)
            {
                Value = _slider.value + Time.deltaTime * speed;
                if (_slider.value >= 1)
                {
                    IsAuto = false;
                }
            }
        }
    }
}
