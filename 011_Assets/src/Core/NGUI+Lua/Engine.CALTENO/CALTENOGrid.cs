/*
 * Bridges an NGUI grid to Lua. Each method registered in ManualRegister is a static C function
 * that reads the widget from Lua stack slot 1. It then acts on the grid, its parent scroll view,
 * an optional UICenterOnChild and an optional UIBetterGrid, all found in OnAwake. Lua can store
 * two callbacks as registry references: one runs from the grid's onReposition event, and the other
 * from UICenterOnChild's onFinished, which CenterOn wires up. OnAwake must run before any Lua call
 * because it finds the components those calls use, and ManualUnRegister releases both references.
 */
using System;
using UnityEngine;
using UniLua;

namespace Engine.CALTENO
{
    public class CALTENOGrid : CALTENOWidget
    {
        /// <summary>
        /// Pseudo-index passed to L_Ref, L_Unref and RawGetI, so callbacks are stored in and
        /// fetched from the same Lua table.
        /// </summary>
        private const int RegistryIndex = -10000;

        private UIGrid _grid;
        private UICenterOnChild _centerOnChild;
        private UIBetterGrid _wrapContent;
        private UIScrollView _view;
        /// <summary>
        /// Registry references to Lua callbacks; 0 means none is set, and every reader checks for 0
        /// before fetching.
        /// </summary>
        private int _pfnOnFinished;
        private int _pfnOnRepostion;

        public UIGrid StaticGrid
        {
            get { return _grid; }
            set { _grid = value; }
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            // The scroll view is looked up from this transform upward and is null when the grid is
            // not inside one.
            _view = NGUITools.FindInParents<UIScrollView>(transform);

            if (_grid == null)
            {
                _grid = StaticGrid;
            }
            if (_grid == null)
            {
                _grid = transform.GetComponent<UIGrid>();
            }
            _centerOnChild = transform.GetComponent<UICenterOnChild>();
            _wrapContent = transform.GetComponent<UIBetterGrid>();
            // Subscribes once per Awake; each grid reposition then runs the Lua callback stored by
            // SetOnRepostion, if there is one.
            _grid.onReposition += OnReposition;
        }
        protected override void ManualRegister()
        {
            base.ManualRegister();
            // Each name becomes a method that Lua calls with the widget as its first argument.
            this.AddFunction("Fresh", Lua_Fresh);
            this.AddFunction("SetCellWidth", Lua_SetCellWidth);
            this.AddFunction("Clear", Lua_Clear);
            this.AddFunction("GetCenteredObject", Lua_CenteredObject);
            this.AddFunction("SetOnFinished", Lua_SetOnFinished);
            this.AddFunction("SetOnRepostion", Lua_OnReposition);
            this.AddFunction("CenterOn", Lua_CenterOn);
            this.AddFunction("DeleteUICenterOnChild", Lua_DeleteUICenterOnChild);
            this.AddFunction("RepositionWithTween", Lua_RepositionWithTween);
            this.AddFunction("SetSmoothGrid", Lua_SetSmoothGrid);
            this.AddFunction("SetSmoothAninateCenter", Lua_SetSmoothAninateCenter);

        }
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetCellWidth(IntPtr L)
        {
            // Stack slot 1 holds the Lua-side widget; any other type makes the cast null and the
            // call does nothing.
            CALTENOGrid self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOGrid;
            if (self == null)
            {
                return 0;
            }
            if (self._grid != null)
            {
                // Slot 2 is converted to a number; the new width only shows after the next
                // Reposition, for example through Fresh.
                self._grid.cellWidth = (float)LuaObject._Lua.ToNumber(2);
            }
            return 0;

        }
        [MonoPInvokeCallbackAttribute(typeof(LuaAPI.lua_CFunction))]
        static int Lua_RepositionWithTween(IntPtr L)
        {
            CALTENOGrid self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOGrid;
            if (self == null)
            {
                return 0;
            }
            if (self._grid != null)
            {
                // Once turned on here, animateSmoothly stays on for later repositions too, until
                // SetSmoothGrid changes it.
                self._grid.animateSmoothly = true;
                self._grid.Reposition();
            }
            return 0;
        }

        protected override void ManualUnRegister()
        {
            // Releases both references so their registry slots can be reused once this widget is
            // no longer bound to Lua.
            if (_pfnOnFinished != 0)
            {
                LuaObject._Lua.L_Unref(RegistryIndex, _pfnOnFinished);
                _pfnOnFinished = 0;
            }
            if (_pfnOnRepostion != 0)
            {
                LuaObject._Lua.L_Unref(RegistryIndex, _pfnOnRepostion);
                _pfnOnRepostion = 0;
            }
            base.ManualUnRegister();
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaAPI.lua_CFunction))]
        static int Lua_DeleteUICenterOnChild(IntPtr l)
        {
            CALTENOGrid self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOGrid;
            if (self == null)
            {
                return 0;
            }
            if (self._centerOnChild != null)
            {
                // After destruction, CenterOn adds a fresh UICenterOnChild, while Fresh and
                // GetCenteredObject skip centering as long as the field is null.
                UnityEngine.Object.Destroy(self._centerOnChild);
                self._centerOnChild = null;
            }
            return 0;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaAPI.lua_CFunction))]
        static int Lua_OnReposition(IntPtr l)
        {
            CALTENOGrid self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOGrid;
            if (self == null)
            {
                return 0;
            }
            // The old reference is released first, so passing nil or any non-function in slot 2
            // simply clears the callback.
            if (self._pfnOnRepostion != 0)
            {
                LuaObject._Lua.L_Unref(RegistryIndex, self._pfnOnRepostion);
                self._pfnOnRepostion = 0;
            }
            if (LuaObject._Lua.Type(2) == LuaType.LUA_TFUNCTION)
            {
                // L_Ref pops the value on top of the stack, so the argument is copied there first
                // and slot 2 itself stays in place.
                LuaObject._Lua.PushValue(2);
                self._pfnOnRepostion = LuaObject._Lua.L_Ref(RegistryIndex);
            }
            return 0;
        }

        void OnReposition()
        {
            if (_pfnOnRepostion != 0)
            {
                ILuaState lua = LibCore.GetLuaContex().Lua;
                lua.RawGetI(RegistryIndex, _pfnOnRepostion);
                // The stored function takes no arguments and returns nothing; on error, the
                // message left on the stack is logged and popped to keep the stack balanced.
                if (lua.PCall(0, 0, 0) != ThreadStatus.LUA_OK)
                {
                    Debug.LogWarning(lua.ToString(-1));
                    lua.Pop(1);
                }
            }
        }
        /// <summary>
        /// Called by UICenterOnChild when a centering started through CenterOn finishes; it follows
        /// the same call pattern as OnReposition.
        /// </summary>
        void OnFinished()
        {
            if (_pfnOnFinished != 0)
            {
                ILuaState lua = LibCore.GetLuaContex().Lua;
                lua.RawGetI(RegistryIndex, _pfnOnFinished);
                if (lua.PCall(0, 0, 0) != ThreadStatus.LUA_OK)
                {
                    Debug.LogWarning(lua.ToString(-1));
                    lua.Pop(1);
                }
            }
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaAPI.lua_CFunction))]
        static int Lua_CenterOn(IntPtr l)
        {
            CALTENOGrid self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOGrid;
            if (self == null)
            {
                return 0;
            }
            if (self._centerOnChild == null)
            {
                // The component is added on demand, so a grid built without one can still be
                // centered.
                self._centerOnChild = self.gameObject.AddComponent<UICenterOnChild>();
                if (self._centerOnChild == null)
                {
                    return 0;
                }
            }
            // Slot 2 must be another bound Lua object; its transform is the child that the scroll
            // view moves to center.
            LuaObject luaChild = LuaObject.GetLuaObject(LuaObject._Lua, 2);
            if (luaChild == null)
            {
                return 0;
            }
            // Assigned on every call, so a component found by GetComponent in OnAwake also reports
            // completion to the Lua callback.
            self._centerOnChild.onFinished = self.OnFinished;
            self._centerOnChild.CenterOn(luaChild.transform);
            return 0;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetOnFinished(IntPtr l)
        {
            CALTENOGrid self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOGrid;
            if (self == null)
            {
                return 0;
            }
            if (self._pfnOnFinished != 0)
            {
                LuaObject._Lua.L_Unref(RegistryIndex, self._pfnOnFinished);
                self._pfnOnFinished = 0;
            }
            if (LuaObject._Lua.Type(2) == LuaType.LUA_TFUNCTION)
            {
                LuaObject._Lua.PushValue(2);
                self._pfnOnFinished = LuaObject._Lua.L_Ref(RegistryIndex);
            }
            return 0;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaAPI.lua_CFunction))]
        static int Lua_Clear(IntPtr l)
        {
            CALTENOGrid self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOGrid;
            if (self == null)
            {
                return 0;
            }
            // Only resets the parent scroll view's position; the grid's children are left as they
            // are.
            UIScrollView scrolView = NGUITools.FindInParents<UIScrollView>(self.CachedTrans);
            if (scrolView != null)
            {
                scrolView.ResetPosition();
            }
            return 0;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaAPI.lua_CFunction))]
        static int Lua_Fresh(IntPtr l)
        {
            CALTENOGrid self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOGrid;
            if (self == null)
            {
                return 0;
            }
            if (self._grid != null)
            {
                // Order matters: children are laid out first, then the scroll view updates against
                // the new bounds, and only then do recentering and the wrap sort run on the new
                // positions.
                self._grid.Reposition();
                if (self._view != null)
                { 
                    self._view.UpdatePosition();
                }
            }
            if (self._centerOnChild != null)
            {
                self._centerOnChild.Recenter();
            }
            if (self._wrapContent != null)
            {
                self._wrapContent.SortBasedOnScrollMovement();
            }
            return 0;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_SetSmoothGrid(IntPtr I)
        {
            CALTENOGrid self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOGrid;
            // Slot 2 is read with Lua truthiness, so nil or a missing argument gives false.
            bool isSmooth = LuaObject._Lua.ToBoolean(2);
            if (self == null)
            {
                return 0;
            }
            if (self._grid != null)
            {
                self._grid.animateSmoothly = isSmooth;
            }
            return 0;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_SetSmoothAninateCenter(IntPtr L)
        {
            CALTENOGrid self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOGrid;
            bool isInCenter = LuaObject._Lua.ToBoolean(2);
            if (self == null)
            {
                return 0;
            }
            if (self._grid != null)
            {
                self._grid.animateSmoothlyFromOrign = isInCenter;
            }
            return 0;
        }

        public override void Start()
        {
            base.Start();
            // Lays the children out once at start, so the grid is arranged before any Lua call to
            // Fresh.
            if (_grid != null)
            {
                _grid.Reposition();
            }
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaAPI.lua_CFunction))]
        static int Lua_CenteredObject(IntPtr l)
        {
            // Returns one value, the centered child's Lua object, or no values (nil in Lua) when
            // there is no centerer, no centered object, or that object carries no CALTENOWidget.
            CALTENOGrid self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOGrid;
            if (self == null)
            {
                return 0;
            }
            if (self._centerOnChild == null)
            {
                return 0;
            }
            GameObject ret = self._centerOnChild.centeredObject;
            if (ret == null)
            {
                return 0;
            }
            CALTENOWidget child = ret.GetComponent<CALTENOWidget>();
            if (child == null)
            {
                return 0;
            }
            child.PushThis();
            return 1;
        }
    }
}
