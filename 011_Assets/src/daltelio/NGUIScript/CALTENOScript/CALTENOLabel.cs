/*
 * Wraps an NGUI UILabel so Lua can set text, format large numbers, style outlines and gradients,
 * animate numbers and react to url clicks. OnAwake resolves the label and, once for all instances,
 * a shared AnimationCurveStore found on a named scene object. SetText records numeric text in
 * OriginNum, and ResetToBeginning later uses that value as the end of a count animation. The
 * animation is driven by a DynamicDigitalEffect component that is found on or added to the same
 * object, and styled from the store. Clicks on url markup go first to a global Lua function and
 * then to a per-label bound callback.
 */
using System;
using UnityEngine;
using Engine.CALTENO;


namespace Engine.CALTENO
{

    public class CALTENOLabel : CALTENOWidget
    {
        /// <summary>
        /// Name of the scene object that OnAwake looks up with GameObject.Find to get the shared
        /// AnimationCurveStore.
        /// </summary>
        public const string StyleStoreNodeName = "anim_style_node";

        /// <summary>
        /// Name of the global Lua function that OnClick tries first, with the clicked url as its
        /// only argument.
        /// </summary>
        public static string LuaOnLabelUrlClick = "OnLabelUrlClick";

        protected UILabel _label;

        /// <summary>
        /// Lua reference returned by LuaObject.Bind. A value of 0 or below means no callback is
        /// bound. The reference is released in ManualUnRegister.
        /// </summary>
        private int _pfnOnClickUrl = 0;//回调

        /// <summary>
        /// Filled lazily by GetComponent in the Lua entry points. ResetToBeginning and BeginToEnd
        /// add the component when it is missing.
        /// </summary>
        private DynamicDigitalEffect m_dynamicDigitalEffect;

        public delegate void PfnCompleteValueTo();
        public PfnCompleteValueTo pfnComValueTo;

        #region 数字格式化

        private const double hundredThousand = 100000d;
        private const double million = 1000000d;
        private const double hundredMillion = 100000000d;
        public static string ms_FormatYI = "{0}亿";
        public static string ms_FormatWan = "{0}万";

        /// <summary>
        /// The last number the label showed. It is set by SetText when the text parses as a double,
        /// and by SetFormatText.
        /// </summary>
        private double m_OriginNum = default(double);
        public double OriginNum { get { return m_OriginNum; } set { m_OriginNum = value; } }
        /// <summary>
        /// True after SetFormatText and false after SetText, so it tells whether the current text
        /// came from FormatText.
        /// </summary>
        private bool m_UseFormatNum = false;

        public bool UseFormatNum { get { return m_UseFormatNum; } }

        public string StringNum { get { return FormatText(m_OriginNum); } }

        #endregion

        /// <summary>
        /// Static, so all labels share one store. It is only looked up while it is still null.
        /// </summary>
        private static AnimationCurveStore m_AnimStore = null;

        public UILabel StaticLabel
        {
            set { _label = value; }
        }

        /// <summary>
        /// Trigger state and clickIsScale are set only when the collider is first created. The size
        /// is updated on every call, with zero depth.
        /// </summary>
        public void AddBoxCollider(int width, int height)
        {
            BoxCollider com = _label.GetComponent<BoxCollider>();
            if (com == null)
            {
                com = _label.gameObject.AddComponent<BoxCollider>();
                com.isTrigger = true;
                clickIsScale = false;
            }
            com.size = new Vector3(width, height, 0);
        }

        private void AuotAddBoxCollider()
        {
            if (_label == null) return;
            // The collider is only added when the text contains url markup. ResizeCollider then
            // fits it to the label.
            if (_label.text.Contains("[url"))
            {
                AddBoxCollider(_label.width, _label.height);
                _label.ResizeCollider();
            }
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            // The order of steps matters: StaticWidget is preferred, then a UILabel on this
            // object. The warning is logged even when that fallback succeeds. Without a label, the
            // method returns before the shared store is searched.
            this.tag = uiTag;

            if (StaticWidget != null)
            {
                _label = StaticWidget as UILabel;
            }
            if (_label == null)
            {
                _label = GetComponent<UILabel>();
                Debug.LogWarning("Static widget missing " + name);
            }
            if (_label == null)
            {
                Debug.LogWarning(string.Format("not found label component,node name is:{0}", name));
                return;
            }
            AuotAddBoxCollider();

            if (m_AnimStore == null)
            {
                // Once any label has found the store, later instances skip this Find. A missing
                // node leaves the store null, so the next label tries again.
                GameObject node = GameObject.Find(StyleStoreNodeName);
                if (node == null)
                {
                    Debug.LogWarning(string.Format("not found {0} Node", StyleStoreNodeName));
                    return;
                }
                m_AnimStore = node.GetComponent<AnimationCurveStore>();
                if (m_AnimStore == null)
                {
                    Debug.LogWarning("not found AnimationCurveStore component");
                }
            }
        }

        private void CompleteScoreDisplay()
        {
            // Raises the completion delegate only when something is subscribed.
            if (pfnComValueTo != null)
            {
                pfnComValueTo();
            }
        }

        protected override void ManualRegister()
        {
            base.ManualRegister();
            // Lua names do not always match the handlers. ResetToBeginningWithStartNum goes to
            // Lua_SetStartNumber, SetFormatText to Lua_SetText, and SetDynamicEndNumber to
            // Lua_SetDynamicNumber.
            AddFunction("OnClickUrl", Lua_OnClickUrl);
            AddFunction("ResetToBeginning", Lua_ResetToBeginning);
            AddFunction("BeginToEnd", Lua_BeginToEnd);
            AddFunction("ResetToBeginningWithStartNum", Lua_SetStartNumber);
            AddFunction("SetFormatText", Lua_SetText);
            AddFunction("SetFormatTextBySymbol", Lua_SetTextBySymbol);
            AddFunction("SetEffectStyle", Lua_SetEffectStyle);
            AddFunction("StopDynamicEffect", Lua_StopDynamicEffect);
            AddFunction("SetDynamicEndNumber", Lua_SetDynamicNumber);
            AddFunction("ShowEmojiLabel", Lua_ShowEmojiLabel);
            AddFunction("SetGradient", Lua_SetGradient);
            AddFunction("SetGradientEnable", Lua_SetGradientEnable);
        }

        protected override void ManualUnRegister()
        {
            // The click reference is released before the base unregisters.
            LuaObject.UnBind(ref _pfnOnClickUrl);
            base.ManualUnRegister();
        }

        [UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SetDynamicNumber(System.IntPtr l)
        {
            CALTENOLabel com = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOLabel;
            if (com == null) return 0;
            // Unlike ResetToBeginning, this never adds a DynamicDigitalEffect. Without one on the
            // object, the call does nothing. Argument 2 is truncated to long, so 12.9 becomes 12.
            if (com.m_dynamicDigitalEffect == null)
            {
                com.m_dynamicDigitalEffect = com.GetComponent<DynamicDigitalEffect>();
            }
            if (com.m_dynamicDigitalEffect == null) return 0;
            com.m_dynamicDigitalEffect.NewNumber = (long)LuaObject._Lua.ToNumber(2);
            return 0;
        }

        [UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_StopDynamicEffect(System.IntPtr l)
        {
            CALTENOLabel com = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOLabel;
            if (com == null) return 0;
            if (com.m_dynamicDigitalEffect == null)
            {
                com.m_dynamicDigitalEffect = com.GetComponent<DynamicDigitalEffect>();
            }
            if (com.m_dynamicDigitalEffect == null) return 0;
            // Ends the running number change through EndChange, and only when a
            // DynamicDigitalEffect is present.
            com.m_dynamicDigitalEffect.EndChange();
            return 0;
        }

        [UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SetText(System.IntPtr l)
        {
            CALTENOLabel com = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOLabel;
            if (com == null) return 0;

            if (com._label == null) return 0;


            // Lua call shape is (component, number). For example, 2500000 is at least one million,
            // so FormatText gives 250 placed into ms_FormatWan. A value of 999999 shows as
            // "999999".
            double logic = LuaObject._Lua.L_CheckNumber(2);

            com.OriginNum = logic;
            
            com.m_UseFormatNum = true;
            com._label.text = com.StringNum;
            return 0;
        }

        [UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SetTextBySymbol(System.IntPtr l)
        {
            CALTENOLabel com = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOLabel;
            if (com == null) return 0;

            if (com._label == null) return 0;


            // Lua call shape is (component, numbers, separator). For example, ("1500000,20", ",")
            // gives the formatted 150 followed by ",20". The result does not touch OriginNum or
            // m_UseFormatNum.
            string logicNum = LuaObject._Lua.L_CheckString(2);
            string s = LuaObject._Lua.L_CheckString(3);

            com._label.text = com.FormatText(logicNum, s);
            return 0;
        }

        [UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SetStartNumber(System.IntPtr l)
        {
            CALTENOLabel com = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOLabel;
            if (com == null) return 0;
            if (com.m_dynamicDigitalEffect == null)
            {
                com.m_dynamicDigitalEffect = com.GetComponent<DynamicDigitalEffect>();
            }
            if (com.m_dynamicDigitalEffect == null) return 0;
            // An omitted or nil argument 2 leaves the start at -1. The end value passed is always
            // 0.
            long startValue = -1;
            if (LuaObject._Lua.Type(2) != UniLua.LuaType.None && LuaObject._Lua.Type(2) != UniLua.LuaType.Nil)
            {
                startValue = (long)LuaObject._Lua.L_CheckNumber(2);
            }
            com.m_dynamicDigitalEffect.SetStartNumber(startValue, 0);
            return 0;
        }

        [UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_ResetToBeginning(System.IntPtr l)
        {
            CALTENOLabel com = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOLabel;
            if (com == null) return 0;

            // Routed through a virtual instance method so subclasses can change how the Lua
            // arguments are read.
            return com.ResetToBeginning(l);
        }

        [UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_BeginToEnd(System.IntPtr l)
        {
            CALTENOLabel com = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOLabel;
            if (com == null) return 0;

            return com.BeginToEnd(l);
        }

        [UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_OnClickUrl(System.IntPtr l)
        {
            CALTENOLabel com = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOLabel;
            if (com == null) return 0;

            // Argument 2 is bound as the per-label url callback that OnClick uses after the global
            // handler.
            com._pfnOnClickUrl = LuaObject.Bind(2);
            return 0;
        }

        [UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SetEffectStyle(System.IntPtr l)
        {
            // The Lua argument layout is as follows. Argument 1 is the component and argument 2 is
            // the UILabel.Effect value. Arguments 3 and 4 are the effect distance x and y, and
            // arguments 5 to 8 are the effect color RGBA in 0–255. The index names do not match
            // these roles, so go by position.
            int n = 1;
            int nPosx = n + 1;
            int nPosy = nPosx + 1;
            int nR = nPosy + 1;
            int nG = nR + 1;
            int nB = nG + 1;
            int nO = nB + 1;
            int nA = nO + 1;

            CALTENOLabel com = LuaObject.GetLuaObject(LuaObject._Lua, n) as CALTENOLabel;
            if (com == null)
                return 0;

            UILabel.Effect eeff = (UILabel.Effect)LuaObject._Lua.L_CheckInteger(nPosx);
            float ep1 = -1.0f;
            float ep2 = -1.0f;
            float eR1 = -1.0f;
            float eG1 = -1.0f;
            float eB1 = -1.0f;
            float eO1 = -1.0f;

            // Each optional argument stays at -1 when it is omitted or nil. -1 also works as the
            // "not given" marker, so an explicit -1 has the same effect.
            if (LuaObject._Lua.Type(nPosy) != UniLua.LuaType.None && LuaObject._Lua.Type(nPosy) != UniLua.LuaType.Nil)
                ep1 = (float)LuaObject._Lua.L_CheckNumber(nPosy);

            if (LuaObject._Lua.Type(nR) != UniLua.LuaType.None && LuaObject._Lua.Type(nR) != UniLua.LuaType.Nil)
                ep2 = (float)LuaObject._Lua.L_CheckNumber(nR);

            
            if (LuaObject._Lua.Type(nG) != UniLua.LuaType.None && LuaObject._Lua.Type(nG) != UniLua.LuaType.Nil)
                eR1 = (float)LuaObject._Lua.L_CheckNumber(nG);

            if (LuaObject._Lua.Type(nB) != UniLua.LuaType.None && LuaObject._Lua.Type(nB) != UniLua.LuaType.Nil)
                eG1 = (float)LuaObject._Lua.L_CheckNumber(nB);

            if (LuaObject._Lua.Type(nO) != UniLua.LuaType.None && LuaObject._Lua.Type(nO) != UniLua.LuaType.Nil)
                eB1 = (float)LuaObject._Lua.L_CheckNumber(nO);

            if (LuaObject._Lua.Type(nA) != UniLua.LuaType.None && LuaObject._Lua.Type(nA) != UniLua.LuaType.Nil)
                eO1 = (float)LuaObject._Lua.L_CheckNumber(nA);



            // The distance is applied only when both values are given, and the color only when all
            // four are given. For example, (com, 1, 2, 2) sets the distance to (2,2) and keeps the
            // current color. The effect style is always applied.
            if (ep1 != -1 && ep2 != -1)
                com._label.effectDistance = new Vector2(ep1, ep2);
            if (eR1 != -1 && eG1 != -1 && eB1 != -1 && eO1 != -1)
                com._label.effectColor = new Color(eR1 / 255f, eG1 / 255f, eB1 / 255f, eO1 / 255f);

            com._label.effectStyle = eeff;
            
            return 0;
        }

        [UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_ShowEmojiLabel(System.IntPtr l)
        {
            CALTENOLabel com = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOLabel;
            if (com == null) return 0;

            if (com._label == null) return 0;

            com._label.ShowEmojiLabel();

            return 0;
        }

        

        protected override void OnClick()
        {
            base.OnClick();

            if (_label == null) return;

            // The url is taken from the point where the camera last hit the label. An empty url
            // means the click landed outside url markup.
            string url = _label.GetUrlAtPosition(UICamera.lastHit.point);
            if (string.IsNullOrEmpty(url))
                return;

            UniLua.ILuaState lua = LibCore.GetLuaContex().Lua;

            // Only a successful call of the global handler ends the method. If it errors, the
            // message is logged, the error is popped and the bound callback still runs. A
            // non-function global is popped so the stack stays balanced.
            lua.GetGlobal(LuaOnLabelUrlClick);
            if (lua.Type(-1) == UniLua.LuaType.Function)
            {
                lua.PushString(url);
                if (lua.PCall(1, 0, 0) == UniLua.ThreadStatus.LUA_OK)
                    return;
                Debug.LogWarning(lua.ToString(-1));
                lua.Pop(1);
            }
            else
            {
                lua.Pop(1);
            }

            if (_pfnOnClickUrl <= 0) return;

            // Fetches the function stored under the bound reference and calls it with the url. An
            // error message is logged and popped.
            lua.RawGetI(-10000, _pfnOnClickUrl);
            lua.PushString(url);
            if (lua.PCall(1, 0, 0) != UniLua.ThreadStatus.LUA_OK)
            {
                Debug.LogWarning(lua.ToString(-1));
                lua.Pop(1);
            }

            

        }

        //以最大255为单位
        public override void SetColor(float red, float green, float blue, float alpha)
        {
            // The arguments are in 0–255 and divided by 255. For example, (255, 128, 0, 255) gives
            // roughly (1, 0.502, 0, 1).
            if (_label != null)
                _label.color = new Color(red / 255.0f, green / 255.0f, blue / 255.0f, alpha / 255.0f);
            else
            {
                _label = GetComponent<UILabel>();
                _label.color = new Color(red / 255.0f, green / 255.0f, blue / 255.0f, alpha / 255.0f);
            }
        }

        [UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SetGradient(System.IntPtr l)
        {
            CALTENOLabel com = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOLabel;
            if (com == null) return 0;

            // Arguments 2 to 5 give the top RGBA and 6 to 9 the bottom RGBA, all in 0–255. Setting
            // them also turns the gradient on.
            float tR = (float)LuaObject._Lua.L_CheckNumber(2) / 255f;
            float tG = (float)LuaObject._Lua.L_CheckNumber(3) / 255f;
            float tB = (float)LuaObject._Lua.L_CheckNumber(4) / 255f;
            float tA = (float)LuaObject._Lua.L_CheckNumber(5) / 255f;
            com._label.gradientTop = new Color(tR, tG, tB, tA);

            float bR = (float)LuaObject._Lua.L_CheckNumber(6) / 255f;
            float bG = (float)LuaObject._Lua.L_CheckNumber(7) / 255f;
            float bB = (float)LuaObject._Lua.L_CheckNumber(8) / 255f;
            float bA = (float)LuaObject._Lua.L_CheckNumber(9) / 255f;
            com._label.gradientBottom = new Color(bR, bG, bB, bA);

            com._label.applyGradient = true;
            return 0;
        }

        [UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SetGradientEnable(System.IntPtr l)
        {
            CALTENOLabel com = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOLabel;
            if (com == null) return 0;
            // Lua truthiness applies: nil or false disables the gradient, and any other value
            // enables it.
            com._label.applyGradient = LuaObject._Lua.ToBoolean(2);
            return 0;
        }

        public override void SetText(string text)
        {
            if(_label == null)
                _label = GetComponent<UILabel>();
            if (_label != null)
            {
                double score;
                // Non-numeric text leaves OriginNum at its previous value. For example, after
                // SetText("42") and then SetText("abc"), OriginNum is still 42.
                bool isNumber = double.TryParse(text, out score);
                if (isNumber)
                {
                    OriginNum = score;
                }
                
                m_UseFormatNum = false;
                _label.text = text;
                // The check runs again because new text may contain url markup that needs a
                // collider.
                AuotAddBoxCollider();
            }
        }

        
        public string FormatText(double logicNum)
        {
            double num = logicNum;
            // Only values of at least one million are shortened. They are divided by 10,000 and
            // truncated to int. For example, 1,234,567 becomes 123.4567 and then 123, placed into
            // ms_FormatWan. Smaller and negative values use plain ToString.
            if (logicNum >= million)
            {
                num = Convert.ToDouble(num / 10000.0);
                return string.Format(ms_FormatWan, (int)num);
            }
            return num.ToString();
        }

        public string FormatText(string logicNum, string _symbol)
        {
            // Only the first character of _symbol is used as the separator. An empty symbol
            // returns "0".
            char[] strBreak = _symbol.ToCharArray();
            if (strBreak.Length == 0)
                return "0";
            string[] _arry = logicNum.Split(strBreak[0]);
            if (_arry.Length == 0)
                return "0";
            string _string = "";
            for (int i = 0; i < _arry.Length; i++)
            {
                double num = 0;
                try
                {
                    // A piece that does not parse counts as 0. For example, ("12,abc", ",") gives
                    // "12,0".
                    num = double.Parse(_arry[i]);
                }
                catch
                {
                    num = 0;
                }
                _string += FormatText(num) + strBreak[0];
            }
            // Removes the separator appended after the last piece.
            _string = _string.Substring(0, _string.Length - 1);
            return _string;
        }

        private void UpdateScoreDisplay(double newScore)
        {
            // The value is rounded up before display, so 3.2 shows as "4". SetText then stores it
            // in OriginNum.
            newScore = Math.Ceiling(newScore);
            SetText(newScore.ToString());
        }

        private DynamicDigitalEffect AddComponent()
        {
            // Adds a new DynamicDigitalEffect each time it is called. Callers only call it after
            // GetComponent found none.
            return gameObject.AddComponent<DynamicDigitalEffect>();
        }

        private void SetStyleData(EAnimStyle style)
        {
            // Both the shared store and the effect must exist. Otherwise the effect keeps its
            // current settings.
            if (m_AnimStore == null)
            {
                Debug.LogWarning("not found AnimationCurveStore component");
                return;
            }
            if (m_dynamicDigitalEffect == null)
            {
                Debug.LogWarning("not found m_dynamicDigitalEffect");
                return;
            }
            StyleItem item = m_AnimStore.GetStyleByEnum(style);
            DDEStruct[] values = item.dynamics.ToArray();
            // Only the first entry of the style's dynamics list is used. It provides the number
            // scale, refresh time and a new AnimationCurve built from its Animation.
            DDEStruct ddeItem = values[0];
            m_dynamicDigitalEffect.numScale = ddeItem.NumScale;
            m_dynamicDigitalEffect.refreshTime = ddeItem.RefreshTime;
            m_dynamicDigitalEffect.mScaleAnim = new AnimationCurve(ddeItem.Animation);
        }

        protected virtual int ResetToBeginning(System.IntPtr l)
        {
            // Lua arguments are (component, start?, style?). They default to start -1 and style
            // ResNum.
            long _startNum = -1;
            EAnimStyle style = EAnimStyle.ResNum;
            if (LuaObject._Lua.Type(2) != UniLua.LuaType.None && LuaObject._Lua.Type(2) != UniLua.LuaType.Nil)
            {
                _startNum = (long)LuaObject._Lua.L_CheckNumber(2);
            }

            if (LuaObject._Lua.Type(3) != UniLua.LuaType.None && LuaObject._Lua.Type(3) != UniLua.LuaType.Nil)
            {
                style = (EAnimStyle)LuaObject._Lua.L_CheckInteger(3);
            }

            // The component is re-fetched on every call and added when missing. The style is
            // applied before the start number is set.
            m_dynamicDigitalEffect = GetComponent<DynamicDigitalEffect>();
            if (m_dynamicDigitalEffect == null)
            {
                m_dynamicDigitalEffect = this.AddComponent();
            }
            SetStyleData(style);
            // The animation ends at OriginNum truncated to long. So SetText or SetFormatText
            // should run first; otherwise the end is whatever OriginNum last held.
            m_dynamicDigitalEffect.SetStartNumber(_startNum, (long)OriginNum);

            return 0;
        }

        protected virtual int BeginToEnd(System.IntPtr l)
        {
            // Lua arguments are (component, start?, end?, style?). Both numbers default to -1 when
            // omitted or nil, and the style defaults to ResNum.
            long _startNum = -1;
            EAnimStyle style = EAnimStyle.ResNum;
            long _endNum = -1;
            if (LuaObject._Lua.Type(2) != UniLua.LuaType.None && LuaObject._Lua.Type(2) != UniLua.LuaType.Nil)
            {
                _startNum = (long)LuaObject._Lua.L_CheckNumber(2);
            }

            if (LuaObject._Lua.Type(3) != UniLua.LuaType.None && LuaObject._Lua.Type(3) != UniLua.LuaType.Nil)
            {
                _endNum = (long)LuaObject._Lua.L_CheckNumber(3);
            }

            if (LuaObject._Lua.Type(4) != UniLua.LuaType.None && LuaObject._Lua.Type(4) != UniLua.LuaType.Nil)
            {
                style = (EAnimStyle)LuaObject._Lua.L_CheckInteger(4);
            }

            m_dynamicDigitalEffect = GetComponent<DynamicDigitalEffect>();
            if (m_dynamicDigitalEffect == null)
            {
                m_dynamicDigitalEffect = this.AddComponent();
            }
            SetStyleData(style);
            // Here the end number comes from Lua instead of OriginNum.
            m_dynamicDigitalEffect.SetStartNumber(_startNum, _endNum);
            return 0;
        }
    }

}
