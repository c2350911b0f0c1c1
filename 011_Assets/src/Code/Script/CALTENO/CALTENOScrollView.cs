/*
 * Exposes a UIScrollView on the same GameObject to Lua through thin wrappers that read their
 * arguments off the Lua stack, with argument 1 as the widget itself. The scroll view is fetched
 * once in OnAwake, and each wrapper passes its arguments straight to it. ManualUnRegister releases
 * the drag-start registry reference if one is held.
 */
using UnityEngine;

using UniLua;

namespace Engine.CALTENO
{
    public class CALTENOScrollView : CALTENOWidget {

        UIScrollView mScrollView;
        int pfnOnDragStart = 0;

        protected override void OnAwake()
        {
            base.OnAwake();
            mScrollView = gameObject.GetComponent<UIScrollView>();
        }

        protected override void ManualRegister()
        {
            base.ManualRegister();
            AddFunction("ResetPosition", Lua_ResetPosition);
            AddFunction("RestrictWithinBounds", Lua_RestrictWithinBounds);
            AddFunction("MoveRelative", Lua_MoveRelative);
            AddFunction("MoveAbsolute", Lua_MoveAbsolute);

            AddFunction("SetDisableDragIfFits", Lua_SetDisableDragIfFits);
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_SetDisableDragIfFits(System.IntPtr l)
        {
            CALTENOScrollView self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOScrollView;
            if ( self == null )
                return 0;

            // ToBoolean reads a missing or nil argument as false, so a call without a second
            // argument turns disableDragIfFits off.
            bool bDist = LuaObject._Lua.ToBoolean(2);
            self.mScrollView.disableDragIfFits = bDist;

            return 0;
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_MoveAbsolute(System.IntPtr l)
        {
            CALTENOScrollView self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOScrollView;
            if ( self == null )
                return 0;

            Vector3 absoluteVec = new Vector3();
            // L_CheckNumber raises a Lua error if an argument is not a number, so all three
            // coordinates are required. The fifth argument is optional and defaults to false.
            absoluteVec.x = (float)(LuaObject._Lua.L_CheckNumber(2));
            absoluteVec.y = (float)(LuaObject._Lua.L_CheckNumber(3));
            absoluteVec.z = (float)(LuaObject._Lua.L_CheckNumber(4));
            bool bFixPositionByBound = LuaObject._Lua.ToBoolean(5);

            self.mScrollView.MyMoveAbsolute(absoluteVec, bFixPositionByBound);

            return 0;
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_MoveRelative(System.IntPtr l)
        {
            CALTENOScrollView self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOScrollView;
            if ( self == null )
                return 0;

            Vector3 relativeVec = new Vector3();
            // Uses the same argument layout as MoveAbsolute: x, y and z of the offset, then the
            // optional bound-fixing flag.
            relativeVec.x = (float)(LuaObject._Lua.L_CheckNumber(2));
            relativeVec.y = (float)(LuaObject._Lua.L_CheckNumber(3));
            relativeVec.z = (float)(LuaObject._Lua.L_CheckNumber(4));
            bool bFixPositionByBound = LuaObject._Lua.ToBoolean(5);

            self.mScrollView.MyMoveRelative(relativeVec, bFixPositionByBound);

            return 0;
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_ResetPosition(System.IntPtr l)
        {
            CALTENOScrollView self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOScrollView;
            if ( self == null )
                return 0;

            self.mScrollView.ResetPosition();
            return 0;
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_RestrictWithinBounds(System.IntPtr l)
        {
            CALTENOScrollView self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOScrollView;
            if ( self == null )
                return 0;

            // A missing second argument counts as false.
            bool instant = LuaObject._Lua.ToBoolean(2);
            self.mScrollView.RestrictWithinBounds(instant);

            return 0;
        }

        protected override void ManualUnRegister()
        {
            // 0 means no reference is held, so there is nothing to release from the registry.
            if (pfnOnDragStart != 0)
            {
                LuaObject._Lua.L_Unref(LuaDef.LUA_REGISTRYINDEX, pfnOnDragStart);
            }
            base.ManualUnRegister();
        }
    }
}
