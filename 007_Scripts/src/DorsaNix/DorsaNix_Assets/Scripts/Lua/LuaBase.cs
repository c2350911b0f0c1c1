/*
 * Links C# objects to Lua tables held in the Lua registry, so script code can call functions
 * registered for each C# type. RefLua creates a table per object, stores a light userdata pointing
 * back to the object under the key _ref, and gives the table a metatable shared by all objects of
 * the same runtime type. Per-type metatables and function tables are kept as registry references
 * in static dictionaries, along with a per-type object count. UnrefLua decrements that count and
 * releases the shared tables when the last object of a type goes. InitAll must run before any
 * RefLua call, and FinalizeAll releases the shared references.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UniLua;
using UnityEngine;

public class LuaBase : ILuaBase
{
    private int _luaIndex;
    private GCHandle _pUserDataHandle;
    private Type _Type;

    /// <summary>
    /// Makes RefFunctions delegate to RefFunctionsNew.
    /// </summary>
    private static bool ms_TempRefNew = false;
    /// <summary>
    /// True by default, so UnrefLua, including the call from the finalizer, returns immediately
    /// until this is cleared.
    /// </summary>
    private static bool ms_TempDisableUnref = true;
    /// <summary>
    /// While true, UnrefLua keeps a type's function table even after the last object of that type
    /// is released.
    /// </summary>
    private static bool ms_TempDisableUnrefFunctions = true;

    /// <summary>
    /// Incremented once per object linked by RefLua and decremented once per object released by
    /// UnrefLua.
    /// </summary>
    private static int ms_LuaBaseCount = 0;
    public static bool TempRefNew
    {
        get
        {
            return ms_TempRefNew;
        }
        set
        {
            ms_TempRefNew = value;
        }
    }

    public static bool TempDisableUnref
    {
        set
        {
            ms_TempDisableUnref = value;
        }
        get
        {
            return ms_TempDisableUnref;
        }
    }

    public static bool TempDisableUnrefFunctions
    {
        set
        {
            ms_TempDisableUnrefFunctions = value;
        }
        get
        {
            return ms_TempDisableUnrefFunctions;
        }
    }

    public static int LuaBaseCount
    {
        get
        {
            return ms_LuaBaseCount;
        }
    }

    //----------
    // 初始化和释放
    //----------
    public static void InitAll()
    {
        // Replaces the per-type dictionaries and caches the shared Lua state that every method
        // here uses.
        _pfnFunctionsTable = new Dictionary<Type, int>();
        _pfnMetatable = new Dictionary<Type, int>();
        _refCount = new Dictionary<Type, int>();

        // For Faster
        _Lua = LibCore.GetLuaContex().Lua;
    }

    public static void FinalizeAll()
    {
        // Releases every cached metatable and function-table reference, then drops the
        // dictionaries and the state. Per-object tables are left alone, and RefLua does nothing
        // until InitAll runs again.
        if (_pfnFunctionsTable != null)
        {
            foreach (KeyValuePair<Type, int> kv in _pfnFunctionsTable)
            {
                _Lua.L_Unref(LuaDef.LUA_REGISTRYINDEX, kv.Value);
            }
            _pfnFunctionsTable = null;
        }
        if (_pfnMetatable != null)
        {
            foreach (KeyValuePair<Type, int> kv in _pfnMetatable)
            {
                _Lua.L_Unref(LuaDef.LUA_REGISTRYINDEX, kv.Value);
            }
            _pfnMetatable = null;
        }

        _Lua = null;
        _pfnFunctionsTable = null;
        _pfnMetatable = null;
        _refCount = null;
    }

    //-----------------------------------------------------------------
    public LuaBase()
    {
        _Type = GetType();
    }

    protected virtual void ExtraRefLua()
    {

    }

    /// <summary>
    /// Handed to the context's BegTableFunction and EndTableFunction calls that bracket table setup
    /// in RefLua.
    /// </summary>
    private List<GCHandle> m_lstLuaFunction = new List<GCHandle>();

    //----------
    // 获取Lua脚本对象
    //----------
    public static LuaBase GetLuaObject(ILuaState lua, int index)
    {
        // Reads field _ref of the table and returns the object behind the light userdata. A
        // non-table gives null, and so does userdata that is not a LuaBase. The copy of the table
        // and the field are popped on both paths.
        if (lua.Type(index) != LuaType.LUA_TTABLE)
        {
            return null;
        }
        lua.PushValue(index);
        lua.PushString("_ref");
        lua.GetTable(-2);

        try
        {
            LuaBase luaBase = (lua.ToUserData(-1).Target as LuaBase);
            lua.Pop(2);
            return luaBase;
        }
        catch (UniLua.ErrorInvokingException ex)
        {
            lua.Pop(2);
            UnityEngine.Debug.LogError(ex.ToString());
            return null;
        }
    }

    //---------------------------------------------------------------
    // 将this这个对象压栈
    //----------------------------------------
    public void PushThis()
    {
        // Pushes nothing when the object is unlinked or the state is gone, so a caller that pops
        // afterwards must first know that a push happened.
        if ((_luaIndex != 0) && (_Lua != null))
        {
            _Lua.RawGetI(LuaDef.LUA_REGISTRYINDEX, _luaIndex);
        }
    }

    //----------
    // 关联脚本
    //----------
    public void RefLua()
    {
		// Links the object only while _luaIndex is 0. The new table is put in the registry first
		// and pushed again to set _ref. ExtraRefLua runs with that table on top of the stack, so
		// overrides can add fields with AddFunction. The stack check expects a net change of zero.
		LuaStackeCheck.CheckBegin(_Lua);
		
        if ((_luaIndex == 0) && (_Lua != null))
        {
            ms_LuaBaseCount++;
            ILuaState lua = _Lua;

            lua.NewTable();
            _luaIndex = lua.L_Ref(LuaDef.LUA_REGISTRYINDEX);

            //BegTableFunction
            LibCore.GetLuaContex().BegTableFunction(m_lstLuaFunction);

            PushThis();

            lua.PushString("_ref");
            // The returned handle is kept so that UnrefLua can free it.
            _pUserDataHandle = lua.PushLightUserData(this);

            lua.SetTable(-3);

            ExtraRefLua();

            lua.Pop(1);

            //EndTableFunction
            LibCore.GetLuaContex().EndTableFunction(m_lstLuaFunction);

            RefFunctions();
        }
		LuaStackeCheck.CheckEnd(_Lua, 0);
    }

    protected void RefFunctions()
    {
        // On the first object of a type, builds a metatable whose __index is a function table
        // filled by ManualRegister, and caches both references. Later objects of that type reuse
        // the cached metatable. Every call adds one to the type's count.
        if (TempRefNew)
        {
            RefFunctionsNew();
            return;
        }
        if (_Type == null)
        {
            _Type = GetType();
        }
        ILuaState lua = _Lua;

        PushThis();

        int pfnMetatable = -1;
        if (!_pfnMetatable.TryGetValue(_Type, out pfnMetatable))
        {
            lua.NewTable();
            pfnMetatable = lua.L_Ref(LuaDef.LUA_REGISTRYINDEX);
            lua.RawGetI(LuaDef.LUA_REGISTRYINDEX, pfnMetatable);
            _pfnMetatable[_Type] = pfnMetatable;

            lua.PushString("__index");

            int pfnFunctions = -1;

            if (!_pfnFunctionsTable.TryGetValue(_Type, out pfnFunctions))
            {
                lua.NewTable();

                pfnFunctions = lua.L_Ref(LuaDef.LUA_REGISTRYINDEX);
                lua.RawGetI(LuaDef.LUA_REGISTRYINDEX, pfnFunctions);
                _pfnFunctionsTable.Add(_Type, pfnFunctions);


                // ManualRegister runs with the new function table on top of the stack, so its
                // AddFunction calls fill that table.
                ManualRegister();
            }
            else
            {
                lua.RawGetI(LuaDef.LUA_REGISTRYINDEX, pfnFunctions);
            }

            lua.SetTable(-3);
        }
        else
        {
            lua.RawGetI(LuaDef.LUA_REGISTRYINDEX, pfnMetatable);
        }


        // The stack holds the object table and the metatable. This attaches the metatable and pops
        // it, and the Pop then removes the table pushed by PushThis.
        lua.SetMetaTable(-2);
        lua.Pop(1);

        if (!_refCount.ContainsKey(_Type))
        {
            _refCount[_Type] = 0;
        }
        _refCount[_Type]++;
    }

    protected void RefFunctionsNew()
    {
        // Sets __index to the C# closure MetaReader instead of the function table, so each lookup
        // finds the type's function table when the call is made. The function table is still built
        // once per type by ManualRegister, then popped.
        if (_Type == null)
        {
            _Type = GetType();
        }
        ILuaState lua = _Lua;

        PushThis();

        int pfnMetatable = -1;
        if (!_pfnMetatable.TryGetValue(_Type, out pfnMetatable))
        {
            lua.NewTable();
            pfnMetatable = lua.L_Ref(LuaDef.LUA_REGISTRYINDEX);
            lua.RawGetI(LuaDef.LUA_REGISTRYINDEX, pfnMetatable);
            _pfnMetatable.Add(_Type, pfnMetatable);

            lua.PushString("__index");
            lua.PushClosure(MetaReader, 0);

            lua.SetTable(-3);
        }
        else
        {
            lua.RawGetI(LuaDef.LUA_REGISTRYINDEX, pfnMetatable);
        }


        lua.SetMetaTable(-2);
        lua.Pop(1);

        int pfnFunctions = -1;

        if (!_pfnFunctionsTable.TryGetValue(_Type, out pfnFunctions))
        {
            lua.NewTable();

            pfnFunctions = lua.L_Ref(LuaDef.LUA_REGISTRYINDEX);
            lua.RawGetI(LuaDef.LUA_REGISTRYINDEX, pfnFunctions);
            _pfnFunctionsTable.Add(_Type, pfnFunctions);


            ManualRegister();

            lua.Pop(1);
        }

        if (!_refCount.ContainsKey(_Type))
        {
            _refCount[_Type] = 0;
        }
        _refCount[_Type]++;
    }

    /// <summary>
    /// Lua calls this as __index with the object table and the key. It finds the object's type
    /// through _ref and returns the matching function from that type's table. The function is
    /// parked in the registry so the table and key below it can be popped, then it is pushed back
    /// and released. A non-function value, or a type with no function table, returns no results,
    /// which Lua reads as nil.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int MetaReader(IntPtr l)
    {
        LuaBase thisObj = GetLuaObject(_Lua, 1);

        if (thisObj == null)
        {
            return 0;
        }

        string key = _Lua.L_CheckString(2);

        int pfnTable;
        if (_pfnFunctionsTable.TryGetValue(thisObj.GetType(), out pfnTable))
        {
            _Lua.RawGetI(LuaDef.LUA_REGISTRYINDEX, pfnTable);
            _Lua.PushString(key);

            _Lua.GetTable(-2);

            if (_Lua.Type(-1) == LuaType.LUA_TFUNCTION)
            {
                int iRef = _Lua.L_Ref(LuaDef.LUA_REGISTRYINDEX);
                _Lua.Pop(2);

                _Lua.RawGetI(LuaDef.LUA_REGISTRYINDEX, iRef);
                _Lua.L_Unref(LuaDef.LUA_REGISTRYINDEX, iRef);
                return 1;
            }
        }

        return 0;
    }

    //----------
    // 释放脚本关联
    //----------
	~LuaBase()
	{
		// With TempDisableUnref at its default of true, this call returns immediately.
		UnrefLua();
	}
	
    public virtual void UnrefLua()
    {
        // Releases the object's table, lets the subclass release its own references, then
        // decrements the type's count. For the last counted object of a type, it also releases the
        // shared metatable, and the function table too unless TempDisableUnrefFunctions is set.
        // Example: three objects of one type give a count of 3. Two releases bring it to 1, and
        // the third removes the type's entry and its metatable.
        if (TempDisableUnref || _luaIndex == 0)
        {
            return;
        }

        if ((_luaIndex != 0) && (_Lua != null))
        {
            _Lua.L_Unref(LuaDef.LUA_REGISTRYINDEX, _luaIndex);
            _luaIndex = 0;
        }

        ManualUnRegister();

        if (!_refCount.ContainsKey(_Type))
        {
            return;
        }

        if (_refCount[_Type] > 1)
        {
            _refCount[_Type]--;
            if (_pUserDataHandle.IsAllocated)
            {
                _pUserDataHandle.Free();
            }
            ms_LuaBaseCount--;
            return;
        }

        _refCount[_Type] = 0;
        _refCount.Remove(_Type);

        int pfnFuncitons = -1;

        if (!TempDisableUnrefFunctions && _pfnFunctionsTable.TryGetValue(_Type, out pfnFuncitons))
        {
            _Lua.L_Unref(LuaDef.LUA_REGISTRYINDEX, pfnFuncitons);
            _pfnFunctionsTable.Remove(_Type);
        }

        int pfnMetatable = -1;
        if (_pfnMetatable.TryGetValue(_Type, out pfnMetatable))
        {
            _Lua.L_Unref(LuaDef.LUA_REGISTRYINDEX, pfnMetatable);
            _pfnMetatable.Remove(_Type);
        }

        if (_pUserDataHandle.IsAllocated)
        {
            _pUserDataHandle.Free();
        }

        ms_LuaBaseCount--;
    }

    protected virtual void ManualUnRegister()
    {

    }

    protected virtual void ManualRegister()
    {

    }

    /// <summary>
    /// Releases a reference held by a subclass and sets it to -1. Values of 0 or below are treated
    /// as unset and left alone.
    /// </summary>
    protected static void UnBind(ref int pfnFunc)
    {
        LuaContex lc = LibCore.GetLuaContex();
        if (lc == null)
        {
            return;
        }

        UniLua.ILuaState ULuaState = lc.Lua;
        if (ULuaState == null)
            return;

        if (pfnFunc <= 0)
        {
            return;
        }

        ULuaState.L_Unref(UniLua.LuaDef.LUA_REGISTRYINDEX, pfnFunc);
        pfnFunc = -1;
        return;
    }

    /// <summary>
    /// Releases any reference already in result before storing the new one, so rebinding the same
    /// field replaces the old function. When the value at index is not a function, result becomes
    /// -1 and false is returned.
    /// </summary>
    protected static bool Bind(ref int result, int index)
    {
        if (result > 0)
        {
            UnBind(ref result);
        }
        result = LuaBase.Bind(index);
        if (result <= 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Stores a copy of the function at index in the registry, leaving the stack as it was. -1
    /// means there is no state or the value is not a function.
    /// </summary>
    protected static int Bind(int index)
    {
        int nIndex = -1;

        UniLua.ILuaState lua = _Lua;
        if (lua == null)
            return nIndex;

        if (lua.Type(index) != UniLua.LuaType.LUA_TFUNCTION)
        {
            return nIndex;
        }
        lua.PushValue(index);
        nIndex = lua.L_Ref(UniLua.LuaDef.LUA_REGISTRYINDEX);
        return nIndex;
    }

    /// <summary>
    /// Expects the target table on top of the stack, as during ManualRegister, and leaves the stack
    /// unchanged.
    /// </summary>
    protected void AddFunction(string funcName, LuaAPI.lua_CFunction func)
    {
        if (_Lua != null)
        {
            _Lua.PushString(funcName);
            _Lua.PushClosure(func, 0);
            _Lua.SetTable(-3);
        }

    }

    //-------------
    // Test
    //---------------

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int TestAAA(IntPtr l)
    {
        _Lua.PushString("Test Register functions,success!");
        return 1;
    }

    /// <summary>
    /// Per-type registry references for the function table and the shared metatable, plus the count
    /// of objects of that type linked through RefFunctions.
    /// </summary>
    public static Dictionary<Type, int> _pfnFunctionsTable = null;
    public static Dictionary<Type, int> _pfnMetatable = null;
    public static Dictionary<Type, int> _refCount = null;
    /// <summary>
    /// Set by InitAll. MetaReader uses this cached state instead of its own state pointer.
    /// </summary>
    public static ILuaState _Lua = null;
}
