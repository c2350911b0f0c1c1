/*
 * Binds a UIEndlessList on the same GameObject to Lua. OnAwake caches the list and subscribes
 * OnUpdateItem to its onUpdateItem event. Every Lua function takes the widget as argument 1, logs
 * a warning and returns when no list was found, and otherwise forwards the call to the list.
 * SetOnUpdateItem stores a Lua function as a registry reference in pfnOnUpdateItem, and whenever
 * the list refreshes an item, OnUpdateItem calls that function. The reference is released when a
 * new callback replaces it and in ManualUnRegister. ShouldMove is the only function that returns a
 * value to Lua.
 */
using System;
using UnityEngine;
using UniLua;

namespace Engine.CALTENO
{
    public class CALTENOEndlessList : CALTENOWidget
    {
        /// <summary>
        /// The same table index is passed to L_Ref, L_Unref and RawGetI, so the callback is stored
        /// in and read back from one table.
        /// </summary>
        private const int LuaRegistryIndex = -10000;

        protected UIEndlessList mEndlessList;
        /// <summary>
        /// Registry reference to the Lua item-refresh callback, where 0 means no callback is set.
        /// </summary>
        protected int pfnOnUpdateItem;

        #region Overides

        protected override void OnAwake()
        {
            base.OnAwake();

            // The list is only looked for once, here. If the component is added later, the event
            // is never hooked and every Lua function below only logs "no endlessList component".
            mEndlessList = GetComponent<UIEndlessList>();
            if (mEndlessList != null)
            {
                mEndlessList.onUpdateItem += OnUpdateItem;
            }
        }

        /// <summary>
        /// Lua注册
        /// </summary>
        protected override void ManualRegister()
        {
            base.ManualRegister();

            AddFunction("Reposition", Lua_Reposition);          //设置列表位置
            AddFunction("SetOnUpdateItem", Lua_SetOnUpdateItem);//设置刷新方法
            AddFunction("ForceUpdateAll", Lua_ForceUpdateAll);  //强制刷新
            AddFunction("SetItemNum", Lua_SetItemNum);          //设置格子数量
            AddFunction("AddItem", Lua_AddChild);            //添加Item
            AddFunction("RemoveItem", Lua_RemoveChild);      //删除Item
            AddFunction("ClearItem", Lua_ClearChild);        //清除上存
            AddFunction("ResetPosition", Lua_ResetPosition);    //重置位置
            AddFunction("Fresh", Lua_Fresh);                    //刷新
            AddFunction("ReleaseItem", Lua_ReleaseChild);    //释放可用格子
            AddFunction("CenterOn", Lua_CenterOn);//中心Item
            AddFunction("CenterOn", Lua_CenterOn);//中心Item
            AddFunction("SetListAnimove", Lua_SetListAnimove);//设置可否中心化动画
            AddFunction("ShouldMove", Lua_ShouldMove);
        }

        protected override void ManualUnRegister()
        {
            // Frees the registry slot so the Lua function is no longer kept alive once this widget
            // is unregistered.
            if (pfnOnUpdateItem != 0)
                _Lua.L_Unref(LuaRegistryIndex, pfnOnUpdateItem);

            base.ManualUnRegister();
        }

        #endregion Overides

        #region Lua_Func

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_CenterOn(IntPtr L)
        {
            var obj = GetLuaObject(_Lua, 1);
            if (obj == null)
            {
                return 0;
            }
            var listBase = obj as CALTENOEndlessList;
            if (listBase.mEndlessList == null)
            {
                Debug.LogWarning("no endlessList component");
                return 0;
            }
            // L_CheckNumber raises a Lua error when argument 2 is not a number. The cast truncates
            // toward zero, so 2.7 becomes index 2.
            var index = (int)_Lua.L_CheckNumber(2);

            // The animation flag is optional: when argument 3 is nil or missing, the list centres
            // without animation.
            bool anim = false;
            if (!_Lua.IsNil(3))
            {
                anim = _Lua.ToBoolean(3);
            }
            listBase.mEndlessList.CenterOn(index, anim);

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_SetListAnimove(IntPtr L)
        {
            var obj = GetLuaObject(_Lua, 1);
            if (obj == null)
            {
                return 0;
            }
            var listBase = obj as CALTENOEndlessList;
            if (listBase.mEndlessList == null)
            {
                Debug.LogWarning("no endlessList component");
                return 0;
            }
            bool anim = _Lua.ToBoolean(2);

            listBase.mEndlessList.SprintAni = anim;

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_Fresh(IntPtr L)
        {
            var obj = GetLuaObject(_Lua, 1);
            if (obj == null)
            {
                return 0;
            }
            var listBase = obj as CALTENOEndlessList;
            if (listBase.mEndlessList == null)
            {
                Debug.LogWarning("no endlessList component");
                return 0;
            }
            // Fresh does the same as SetItemNum followed by ForceUpdateAll, but in one Lua call.
            listBase.mEndlessList.ItemNum = (int)_Lua.L_CheckNumber(2);
            listBase.mEndlessList.ForceUpdateAll();

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_ResetPosition(IntPtr l)
        {
            var c = GetLuaObject(_Lua, 1);
            if (c == null)
            {
                return 0;
            }
            var listBase = c as CALTENOEndlessList;
            if (listBase.mEndlessList == null)
            {
                Debug.LogWarning("no endlessList component");
                return 0;
            }
            listBase.mEndlessList.ResetPosition();
            return 0;
        }

        /// <summary>
        /// 从EndlessList中移除顶层对象
        /// </summary>
        /// <param name="l"></param>
        /// <returns></returns>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_RemoveChild(IntPtr l)
        {
            var froup = GetLuaObject(_Lua, 1);
            if (froup == null)
            {
                return 0;
            }
            var listBase = froup as CALTENOEndlessList;
            if (listBase.mEndlessList == null)
            {
                Debug.LogWarning("no endlessList component");
                return 0;
            }

            // Argument 2 is another bound Lua object, and its Transform is what the list removes.
            var go = GetLuaObject(_Lua, 2);
            listBase.mEndlessList.RemoveChild(go.transform);
            return 0;
        }

        /// <summary>
        /// 添加一个顶级对象到列表中
        /// </summary>
        /// <param name="l"></param>
        /// <returns></returns>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_AddChild(IntPtr l)
        {
            var froup = GetLuaObject(_Lua, 1);
            if (froup == null)
            {
                return 0;
            }
            var listBase = froup as CALTENOEndlessList;
            if (listBase.mEndlessList == null)
            {
                Debug.LogWarning("no endlessList component");
                return 0;
            }

            // Argument 2 is another bound Lua object, and its Transform is what the list adds.
            var go = GetLuaObject(_Lua, 2);
            listBase.mEndlessList.AddChild(go.transform);
            return 0;
        }

        /// <summary>
        /// 在EndlessList中清除child
        /// </summary>
        /// <param name="L"></param>
        /// <returns></returns>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_ClearChild(IntPtr L)
        {
            var froup = GetLuaObject(_Lua, 1);
            if (froup == null)
            {
                return 0;
            }
            var listBase = froup as CALTENOEndlessList;
            if (listBase.mEndlessList == null)
            {
                Debug.LogWarning("no endlessList component");
                return 0;
            }

            var go = GetLuaObject(_Lua, 2);
            listBase.mEndlessList.ClearChild();
            return 0;
        }

        /// <summary>
        /// 释放下一个可用格子
        /// </summary>
        /// <param name="L"></param>
        /// <returns></returns>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_ReleaseChild(IntPtr L)
        {
            var froup = GetLuaObject(_Lua, 1);
            if (froup == null)
            {
                return 0;
            }
            var listBase = froup as CALTENOEndlessList;
            if (listBase.mEndlessList == null)
            {
                Debug.LogWarning("no endlessList component");
                return 0;
            }

            var go = GetLuaObject(_Lua, 2);
            listBase.mEndlessList.ReleaseChild();
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_SetItemNum(IntPtr l)
        {
            var c = GetLuaObject(_Lua, 1);
            if (c == null)
            {
                return 0;
            }
            var listBase = c as CALTENOEndlessList;
            if (listBase.mEndlessList == null)
            {
                Debug.LogWarning("no endlessList component");
                return 0;
            }
            // Only the count changes here. Unlike Fresh, ForceUpdateAll is not called afterwards.
            listBase.mEndlessList.ItemNum = (int)_Lua.L_CheckNumber(2);
            return 0;
        }

        /// <summary>
        /// 为自己的格子分配索引，并更新格子的形象
        /// </summary>
        /// <param name="l"></param>
        /// <returns></returns>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_ForceUpdateAll(IntPtr l)
        {
            var c = GetLuaObject(_Lua, 1);
            if (c == null)
            {
                return 0;
            }
            var listBase = c as CALTENOEndlessList;
            if (listBase.mEndlessList == null)
            {
                Debug.LogWarning("no endlessList component");
                return 0;
            }
            listBase.mEndlessList.ForceUpdateAll();
            return 0;
        }

        /// <summary>
        /// OnUpdateItem
        /// </summary>
        protected virtual void OnUpdateItem(int index, Transform trans, int orgIndex)
        {
            // With no callback set, the list still updates its items, but Lua is not told about
            // them.
            if (pfnOnUpdateItem != 0)
            {
                var state = LibCore.GetLuaContex().Lua;
                // The call is built on the stack as the function, then index, then the item's
                // widget, then orgIndex. For example, item 3 showing data row 7 calls fn(3,
                // widget, 7).
                state.RawGetI(LuaRegistryIndex, pfnOnUpdateItem);
                state.PushInteger(index);

                var widget = trans.GetComponent<CALTENOWidget>();
                if (widget != null)
                {
                    widget.PushThis();
                }
                else
                {
                    // The callback still receives three arguments, with nil in the widget slot, so
                    // Lua code must handle a nil item.
                    Debug.LogWarning("can't find huiwidget");
                    state.PushNil();
                }
                state.PushInteger(orgIndex);
                // The call expects zero results. On error, the message at the top of the stack is
                // logged and popped, so the stack stays balanced and the error does not reach
                // UIEndlessList.
                if (state.PCall(3, 0, 0) != 0)
                {
                    Debug.LogWarning(state.ToString(-1));
                    state.Pop(1);
                }
            }
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_SetOnUpdateItem(IntPtr l)
        {
            var c = GetLuaObject(_Lua, 1);
            if (c == null)
            {
                return 0;
            }
            var listBase = c as CALTENOEndlessList;
            if (listBase.mEndlessList == null)
            {
                Debug.LogWarning("no endlessList component");
                return 0;
            }

            // The old reference is released first. Calling again replaces the callback, and
            // passing anything that is not a function, such as nil, just clears it.
            if (listBase.pfnOnUpdateItem != 0)
            {
                _Lua.L_Unref(LuaRegistryIndex, listBase.pfnOnUpdateItem);
                listBase.pfnOnUpdateItem = 0;
            }
            if (_Lua.Type(2) == LuaType.LUA_TFUNCTION)
            {
                // L_Ref pops the value it stores, so the function is copied to the top of the
                // stack first.
                _Lua.PushValue(2);
                listBase.pfnOnUpdateItem = _Lua.L_Ref(LuaRegistryIndex);
            }
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_Reposition(IntPtr l)
        {
            var c = GetLuaObject(_Lua, 1);
            if (c == null)
            {
                return 0;
            }
            var listBase = c as CALTENOEndlessList;
            if (listBase.mEndlessList == null)
            {
                Debug.LogWarning("no endlessList component");
                return 0;
            }
            listBase.mEndlessList.Reposition();
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_ShouldMove(IntPtr l)
        {
            var c = GetLuaObject(_Lua, 1);
            if (c == null)
            {
                return 0;
            }
            var listBase = c as CALTENOEndlessList;
            if (listBase.mEndlessList == null)
            {
                Debug.LogWarning("no endlessList component");
                return 0;
            }
            // L_CheckInteger raises a Lua error when argument 2 is not an integer.
            var index = _Lua.L_CheckInteger(2);
            _Lua.PushBoolean(listBase.mEndlessList.ShouldMove(index));
            // Returns one result, the boolean. The early exits above return 0, so in those cases
            // Lua sees nil.
            return 1;
        }

        #endregion Lua_Func
    }
}
