/*
 * Exposes a UITable's Reposition to Lua under the name "Reposition". The component is looked up in
 * OnAwake, and if it is missing the call does nothing.
 */
using System;
using UContext = UniLua.LuaAPI;
namespace Engine.CALTENO
{
    public class CALTENOTable : CALTENOWidget
    {
        UITable mTable;
        protected override void OnAwake()
        {
            base.OnAwake();

            mTable = transform.GetComponent<UITable>();
        }

        protected override void ManualRegister()
        {
            base.ManualRegister();
            AddFunction("Reposition", Lua_Reposition);
        }

        void Reposition()
        {
            if (mTable == null)
                return;

            mTable.Reposition();
        }


        [UniLua.MonoPInvokeCallbackAttribute(typeof(UContext.lua_CFunction))]
        static int Lua_Reposition(IntPtr l)
        {
            // Argument 1 must be this widget type; anything else returns with no effect.
            CALTENOTable Widget = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOTable;
            if (Widget == null)
            {
                return 0;
            }

            Widget.Reposition();

            return 0;
        }

    }
}
