/*
 * Manages a top-level UI panel and its child panels for Lua. It shows and hides the object,
 * optionally with tweens or after a delay, and orders panels by depth according to their layer.
 * Two static counters, one for the Middle layer and one for the Top layer, are shared by every
 * instance, so each MakeTop call raises this root above every root of its layer raised before it.
 * Child panels collected in OnAwake follow the root panel's depth in ApplyDepthToChilds. Show and
 * Hide report Middle-layer roots through the static callbacks.
 */
using System;
using UnityEngine;
using UniLua;

namespace Engine.CALTENO
{
    public class CALTENORoot : CALTENOAdvancedWidget
    {
        private const int RegistryIndex = -10000;

        /// <summary>
        /// Starting depths; each MakeTop on a layer adds 10 to that layer's counter, which keeps
        /// Top roots far above Middle roots.
        /// </summary>
        private static int _middleLayerSeed = 1000;
        private static int _topLayerSeed = 1000000;

        private CALTENOLayer _layer = CALTENOLayer.Middle;

        private PList<UIPanel> _childPanel;
        /// <summary>
        /// Seconds left before the delayed hide, counted down in OnUpdate only while IsReset is
        /// set.
        /// </summary>
        private float delayTime;
        /// <summary>
        /// Registry reference to the Lua function that runs after TweenHide finishes, or 0 when
        /// there is none.
        /// </summary>
        private int hideIndex;
        private bool IsReset;
        /// <summary>
        /// Static hooks run by Show and Hide, for Middle-layer roots only.
        /// </summary>
        public static Action<CALTENORoot> ms_ShowCallback;
        public static Action<CALTENORoot> ms_HideCallback;

        public void AddChildPanel(UIPanel child)
        {
            // Duplicates are skipped so that each panel gets only one depth slot.
            if (!_childPanel.Contains(child))
            {
                _childPanel.Add(child);
            }
        }

        public bool RemoveChildPanel(UIPanel child)
        {
            if (_childPanel == null)
            {
                return false;
            }

            return _childPanel.Remove(child);
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            if (StaticPanel == null)
            {
                StaticPanel = StaticPanel;
            }
            // GetComponentsInChildren also returns a panel on this object itself, and it leaves
            // out panels on inactive children.
            UIPanel[] components = GetComponentsInChildren<UIPanel>();
            _childPanel = new PList<UIPanel>();
            for (int i = 0; i < components.Length; i++)
            {
                _childPanel.Add(components[i]);
            }
        }


        protected override void OnDisable()
        {
            base.OnDisable();
            //bugfix 020, 为解决套UIRoot引起对象翻转bug
            if (CachedTrans != null)
            {
                CachedTrans.localScale = Vector3.one;
            }
        }

        protected override void ManualRegister()
        {
            base.ManualRegister();
            this.AddFunction("SetLayer", Lua_SetLayer);
            this.AddFunction("GetLayer", Lua_GetLayer);
            this.AddFunction("SetDelayHide", Lua_SetDelayHide);
            this.AddFunction("TweenShow", Lua_TweenShow);
            this.AddFunction("TweenHide", Lua_TweenHide);
        }

        protected override void ManualUnRegister()
        {
            if (hideIndex != 0)
            {
                LuaObject._Lua.L_Unref(RegistryIndex, hideIndex);
                hideIndex = 0;
            }
            base.ManualUnRegister();
        }

        public override void Hide()
        {
            //防止Widget挂在UIRoot下，Hide导致UI Anchor报错
            if (gameObject != null)
            {
                gameObject.SetActive(false);
            }
            // Bottom and Top roots are hidden without notifying the callback.
            if (_layer == CALTENOLayer.Middle && ms_HideCallback != null)
            {
                ms_HideCallback(this);
            }
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaAPI.lua_CFunction))]
        static int Lua_GetLayer(IntPtr l)
        {
            CALTENORoot self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENORoot;
            if (self == null)
            {
                return 0;
            }
            LuaObject._Lua.PushInteger((int)self._layer);
            return 1;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetDelayHide(IntPtr l)
        {
            CALTENORoot self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENORoot;
            if (self == null)
            {
                return 0;
            }

            // Calling again restarts the countdown; for example, 1.5 seconds at 60 frames per
            // second hides the root after about 90 frames.
            self.delayTime = (float)LuaObject._Lua.L_CheckNumber(2);
            self.IsReset = true;


            return 0;
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetLayer(IntPtr l)
        {
            CALTENORoot self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENORoot;
            if (self == null)
            {
                return 0;
            }
            int layer = LuaObject._Lua.L_CheckInteger(2);
            // The integer is cast without a check; a value that matches no layer makes MakeTop
            // leave the depth alone.
            self._layer = (CALTENOLayer)(layer);

            return 0;
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaAPI.lua_CFunction))]
        static int Lua_TweenHide(IntPtr l)
        {
            CALTENORoot self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENORoot;
            if (self == null)
            {
                return 0;
            }
            if (self.hideIndex != 0)
            {
                LuaObject._Lua.L_Unref(RegistryIndex, self.hideIndex);
                self.hideIndex = 0;
            }
            // The previous function is released first; nil or any non-function leaves no callback,
            // but the tween still runs.
            if (LuaObject._Lua.Type(2) == LuaType.LUA_TFUNCTION)
            {
                LuaObject._Lua.PushValue(2);
                self.hideIndex = LuaObject._Lua.L_Ref(RegistryIndex);
            }
            // On completion, the root is hidden before the Lua function runs; the reference stays
            // registered until it is replaced or ManualUnRegister releases it.
            UIAnimatTools.TweenHide(self.gameObject, () =>
            {
                self.Hide();
                    if (self.hideIndex != 0)
                    {
                        LuaObject._Lua.RawGetI(RegistryIndex, self.hideIndex);
                        if (LuaObject._Lua.PCall(0, 0, 0) != ThreadStatus.LUA_OK)
                        {
                            Debug.LogWarning(LuaObject._Lua.ToString(-1));
                            LuaObject._Lua.Pop(1);
                        }
                    }

            });
            return 0;
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaAPI.lua_CFunction))]
        static int Lua_TweenShow(IntPtr l)
        {
            CALTENORoot self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENORoot;
            if (self == null)
            {
                return 0;
            }
            self.Show();
            // Activated first so that the scale tween runs on an active object.
            UIAnimatTools.TweenScaleShow(self.gameObject);
            return 0;
        }
        public void MakeTop(bool dirty = false)
        {
            if (StaticPanel != null)
            {
                switch (_layer)
                {
                    case CALTENOLayer.Bottom:
                        break;

                    case CALTENOLayer.Middle:
                        // Skipped when this root already holds the layer's current top depth,
                        // unless dirty forces a new one; for example, the first Middle call moves
                        // the counter from 1000 to 1010 and sets the panel depth to 1010.
                        if (StaticPanel.depth != _middleLayerSeed || dirty)
                        {
                            SetPanelDepth(ref _middleLayerSeed);
                        }
                        break;
                    case CALTENOLayer.Top:

                        if (StaticPanel.depth != _topLayerSeed || dirty)
                        {
                            SetPanelDepth(ref _topLayerSeed);
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        public override void SetDepth(int depth)
        {
            StaticPanel.depth = depth;
            ApplyDepthToChilds();
        }

        public int LuaIndex
        {
            get { return _luaIndex; }
        }

        protected override void OnDestroy()
        {
            if (_childPanel != null)
            {
                _childPanel.Release();
                _childPanel = null;
            }

            base.OnDestroy();
        }
        private void SetPanelDepth(ref int dwDepth)
        {
            // The counter is passed by reference, so the raised value is shared by every root of
            // that layer.
            dwDepth += 10;
            StaticPanel.depth = dwDepth;
            ApplyDepthToChilds();
        }
        public void ApplyDepthToChilds()
        {
            for (int index = 0; index < _childPanel.Count; index++)
            {
                var tempdepth = _childPanel[index].depth;
                // The old depth is discarded, and the child at index i gets the root depth + i;
                // with a root at 1010, the children take 1010, 1011 and so on, so more than ten
                // entries reach into the next step of 10.
                tempdepth = StaticPanel.depth + index;
                _childPanel[index].depth = tempdepth;
            }
        }
        public override void Show()
        {
            //防止Widget挂在UIRoot下，Show导致UI Anchor报错
            if (gameObject != null)
            {
                gameObject.SetActive(true);
            }

            if (_layer == CALTENOLayer.Middle && ms_ShowCallback != null)
            {
                ms_ShowCallback(this);
            }
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            if (IsReset)
            {
                // Decrements by frame time until the value reaches zero or below, then hides the
                // root once and stops counting.
                delayTime -= Time.deltaTime;
                if (delayTime <= 0)
                {
                    IsReset = false;
                    Hide();
                }
            }
        }
    }
}
