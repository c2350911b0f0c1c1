/*
 * The interface that the rest of the code uses for one native Lua state. Its methods follow Lua C
 * API stack rules: positive indices count from the bottom, negative from the top.
 */
using System;
using System.Runtime.InteropServices;

namespace UniLua
{
    // what LuaState implements over native Lua 5.1
    public interface ILuaState
    {
        void Final();
        /// <summary>
        /// The raw lua_State pointer, for calling LuaAPI functions directly, as LuaContex.DoFile
        /// does with luaL_loadfile.
        /// </summary>
        IntPtr GetLuaPtr();
        bool CheckStack(int size);
        void Concat(int n);
        void CreateTable(int narray, int nrec);
        void Error();
        void GetField(int index, string key);
        void GetGlobal(string name);
        /// <summary>
        /// The what argument picks the action. With LUA_GCCOUNT the result is Lua's memory use in
        /// kilobytes, which is what LuaContex.GetUsedMemory returns.
        /// </summary>
        int GC(LuaAPI.LuaGCOptions what, int data);
        bool GetMetaTable(int index);
        void GetTable(int index);
        int GetTop();
        void Insert(int index);
        bool IsFunction(int index);
        bool IsNil(int index);
        bool IsNone(int index);
        bool IsNoneOrNil(int index);
        bool IsString(int index);
        bool IsTable(int index);
        int L_CheckInteger(int narg);
        double L_CheckNumber(int narg);
        string L_CheckString(int narg);
        void L_CheckType(int index, LuaType t);
        ThreadStatus L_DoFile(string filename);
        ThreadStatus L_DoString(string s);
        void L_OpenLibs();
        /// <summary>
        /// Pops the top value into table t and returns an integer reference to it. With
        /// LuaDef.LUA_REGISTRYINDEX this gives registry refs such as LuaInfo's Metatable and
        /// MetaFunction.
        /// </summary>
        int L_Ref(int t);
        void L_Unref(int t, int reference);
        int Len(int index);
        void NewTable();
        bool Next(int index);
        /// <summary>
        /// Returns LUA_OK on success. On failure the error message is left on top of the stack,
        /// where LuaContex.DoFile reads it and then pops it.
        /// </summary>
        ThreadStatus PCall(int numArgs, int numResults, int errFunc);
        void Pop(int n);
        void PushBoolean(bool b);
        void PushClosure(LuaAPI.lua_CFunction f, int n);
        /// <summary>
        /// These pushes return a GCHandle instead of void. LuaContex's BegTableFunction and
        /// EndTableFunction take lists of such handles.
        /// </summary>
        GCHandle PushCSharpClosure(CSharpFunctionDelegate f, int n);
        GCHandle PushCSharpFunction(CSharpFunctionDelegate f);
        void PushInteger(int n);
        GCHandle PushLightUserData(object o);
        void PushNil();
        void PushNumber(double n);
        void PushString(string s);
        void PushLString(IntPtr p, int size);
        void PushValue(int index);
        bool RawEqual(int index1, int index2);
        void RawGet(int index);
        void RawGetI(int index, int n);
        int RawLen(int index);
        void RawSet(int index);
        void RawSetI(int index, int n);
        void Remove(int index);
        void Replace(int index);
        void SetField(int index, string key);
        void SetGlobal(string name);
        void SetMetaTable(int index);
        void SetTable(int index);
        void SetTop(int top);
        bool ToBoolean(int index);
        int ToInteger(int index);
        double ToNumber(int index);
        object ToObject(int index);
        string ToString(int index);
        IntPtr ToLString(int index, out int len);
        GCHandle ToUserData(int index);
        LuaType Type(int index);
        string TypeName(LuaType t);
    }
}
