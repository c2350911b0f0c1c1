/*
 * Wraps a native Lua state behind the ILuaState interface, forwarding each stack operation to the
 * LuaAPI P/Invoke layer through the single pointer m_lua. C# delegates become Lua functions by
 * putting a GCHandle to each delegate into a light userdata upvalue of the shared native entry
 * point Lua_DispatchFun. That entry point gets the delegate back and runs it against the most
 * recently constructed instance, which is kept in a static field. C# objects cross the same way:
 * PushLightUserData sends a handle pointer, and ToObject or ToUserData turn it back. Once Final
 * clears the pointer, the guarded methods throw StateCloseException.
 */
using System;
using System.Runtime.InteropServices;
using PlatformPlugin;

namespace UniLua
{
    internal class LuaState : ILuaState
    {
        /// <summary>
        /// Set by every constructor call, so it holds the last LuaState created. Lua_DispatchFun is
        /// static and receives only a raw lua_State pointer, so it uses this instance to run
        /// delegates.
        /// </summary>
        private static LuaState m_GlobalLuaState;

        /// <summary>
        /// The static fields keep these delegates reachable for as long as native code can call
        /// through the function pointers marshalled from them.
        /// </summary>
        private static readonly LuaAPI.lua_CFunction s_PanicFun = Lua_Panic;
        private static readonly LuaAPI.lua_CFunction s_DispatchFun = Lua_DispatchFun;

        /// <summary>
        /// In this class it is read only by ToInteger, to decide whether an out-of-range number
        /// throws. Being static, it applies to every instance.
        /// </summary>
        private static bool m_EnableException = true;
        public static bool EnableException
        {
            get
            {
                return m_EnableException;
            }
            set
            {
                m_EnableException = value;
            }
        }

        private bool m_EnableRefCounter;

        public bool EnableRefCounter
        {
            get
            {
                return m_EnableRefCounter;
            }
            set
            {
                m_EnableRefCounter = value;
            }
        }


        /// <summary>
        /// The native state pointer. IntPtr.Zero means detached, and every guarded method tests for
        /// it first. Lua_DispatchFun temporarily replaces it with the pointer of the calling
        /// thread.
        /// </summary>
        private IntPtr m_lua = IntPtr.Zero;

        /// <summary>
        /// Registers Lua_Panic so that an unprotected Lua error surfaces as a C# exception instead
        /// of the library's default panic handling. Then it asks for 1000 free stack slots up
        /// front. The pointer usually comes from Create.
        /// </summary>
        public LuaState(IntPtr lua)
        {
            m_GlobalLuaState = this;
            m_lua = lua;
            LuaAPI.lua_atpanic(m_lua, s_PanicFun);
            CheckStack(1000);
        }

        /// <summary>
        /// Only the managed pointer is cleared here; this method does not close the native state.
        /// After this call, Lua_DispatchFun returns 0 without invoking the delegate.
        /// </summary>
        public void Final()
        {
            m_lua = IntPtr.Zero;
        }

        public int AbsIndex(int index)
        {
            throw new NotImplementedException();
        }

        public void Call(int numArgs, int numResults)
        {
            throw new NotImplementedException();
        }

        public void CallK(int numArgs, int numResults, int context,
                          CSharpFunctionDelegate continueFunc)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Formats the message and passes it to the Lua global "warn", but only when that global is
        /// a function; otherwise the pushed value is popped and nothing happens. For example,
        /// CallPrint("x={0}", 3) calls warn("x=3"). If the call fails, PCall leaves the error
        /// message on the stack, and it is popped so the stack ends at its original height.
        /// </summary>
        private void CallPrint(string info, params object[] par)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            string oo = string.Format(info, par);
            GetGlobal("warn");
            if (Type(-1) != LuaType.LUA_TFUNCTION)
            {
                Pop(1);
                return;
            }
            PushString(oo);
            ThreadStatus status = PCall(1, 0, 0);
            if (status != 0)
            {
                //考虑异常情况
                Pop(1);
            }
        }

        /// <summary>
        /// Returns false when the stack cannot grow by size slots. Instance methods that call into
        /// LuaAPI open with the same zero-pointer guard seen here.
        /// </summary>
        public bool CheckStack(int size)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            return LuaAPI.lua_checkstack(m_lua, size);
        }

        /// <summary>
        /// Pops the top n values and pushes their concatenation, following Lua's own concatenation
        /// rules.
        /// </summary>
        public void Concat(int n)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

          	LuaAPI.lua_concat(m_lua, n);
        }
        
        /// <summary>
        /// Returns the raw pointer of a fresh native state. The caller wraps it in a LuaState,
        /// which is what makes it the global instance used by dispatch.
        /// </summary>
        public static IntPtr Create()
        {
            return LuaAPI.luaL_newstate();
        }

        public void CreateTable(int narray, int nrec)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            LuaAPI.lua_createtable(m_lua, narray, nrec);
        }

        public string DebugGetInstructionHistory()
        {
            throw new NotImplementedException();
        }

        public void Error()
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            LuaAPI.lua_error(m_lua);
        }
        
        public ThreadStatus GetContext(out int context)
        {
            throw new NotImplementedException();
        }

        public void GetField(int index, string key)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            LuaAPI.lua_getfield(m_lua, index, key);
        }

        public void GetGlobal(string name)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            LuaAPI.lua_getglobal(m_lua, name);
        }

        /// <summary>
        /// Passes the option and its data argument straight to lua_gc and returns its integer
        /// result, whose meaning depends on the option.
        /// </summary>
        public int GC(LuaAPI.LuaGCOptions what, int data)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            return LuaAPI.lua_gc(m_lua, what, data);
        }

        public IntPtr GetLuaPtr()
        {
            return m_lua;
        }

        /// <summary>
        /// True only when the value has a metatable, which is then pushed. On false, nothing is
        /// pushed, so callers must pop only after a true result.
        /// </summary>
        public bool GetMetaTable(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            return LuaAPI.lua_getmetatable(m_lua,
                                             index) != 0;
        }

        public void GetTable(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            LuaAPI.lua_gettable(m_lua, index);
        }
        
        public int GetTop()
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            int oo = LuaAPI.lua_gettop(m_lua);
            return oo;
        }

        public string GetUpvalue(int funcIndex, int n)
        {
            throw new NotImplementedException();
        }

        public void Insert(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            LuaAPI.lua_insert(m_lua, index);
        }

        public bool IsFunction(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            return LuaAPI.lua_type(m_lua, index) == LuaType.LUA_TFUNCTION;
        }

        public bool IsNil(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            return LuaAPI.lua_type(m_lua, index) == LuaType.LUA_TNIL;
        }

        public bool IsNone(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            return LuaAPI.lua_type(m_lua, index) == LuaType.LUA_TNONE;
        }

        /// <summary>
        /// The check lua_type &lt;= 0 covers both LUA_TNONE (-1, an index past the top) and
        /// LUA_TNIL (0), because every other Lua type code is positive.
        /// </summary>
        public bool IsNoneOrNil(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            return LuaAPI.lua_type(m_lua, index) <= 0;
        }

        public bool IsString(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            return LuaAPI.lua_type(m_lua, index) == LuaType.LUA_TSTRING;
        }

        public bool IsTable(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            return LuaAPI.lua_type(m_lua, index) == LuaType.LUA_TTABLE;
        }

        public void L_ArgCheck(bool cond, int narg, string extraMsg)
        {
            throw new NotImplementedException();
        }

        public int L_ArgError(int narg, string extraMsg)
        {
            throw new NotImplementedException();
        }

        public bool L_CallMeta(int obj, string name)
        {
            throw new NotImplementedException();
        }

        public void L_CheckAny(int narg)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Like the other L_Check members, this raises a Lua error from inside luaL_checkinteger
        /// when the argument does not qualify, rather than returning a sentinel.
        /// </summary>
        public int L_CheckInteger(int narg)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            int oo = LuaAPI.luaL_checkinteger(m_lua, narg);
            return oo;
        }

        public double L_CheckNumber(int narg)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            return LuaAPI.luaL_checknumber(m_lua, narg);
        }

        public void L_CheckStack(int size, string msg)
        {
            throw new NotImplementedException();
        }

        public string L_CheckString(int narg)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            return LuaAPI.luaL_checkstring(m_lua, narg);
        }

        public void L_CheckType(int index, LuaType t)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            LuaAPI.luaL_checktype(m_lua, index, (int)t);
        }

        public ulong L_CheckUInt64(int narg)
        {
            throw new NotImplementedException();
        }

        public uint L_CheckUnsigned(int narg)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A load failure and a run failure both throw the same "lua loadfile failed" message. The
        /// chunk runs with LUA_MULTRET, so all of its return values stay on the stack after
        /// success.
        /// </summary>
        public ThreadStatus L_DoFile(string filename)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            int ret = LuaAPI.luaL_loadfile(m_lua, filename);
            if (ret != 0)
            {
                throw new Exception(string.Format(
                    "lua loadfile failed {0}", filename));
            }

            ret = LuaAPI.lua_pcall(m_lua, 0, LuaAPI.LUA_MULTRET, 0);

            if (ret != 0)
            {
                throw new Exception(string.Format(
                    "lua loadfile failed {0}", filename));
            }

            return ThreadStatus.LUA_OK;
        }

        /// <summary>
        /// Unlike L_DoFile, this reports both a compile failure and a runtime failure as LUA_ERRRUN
        /// instead of throwing. In either case the error message is left on the stack for the
        /// caller to read or pop.
        /// </summary>
        public ThreadStatus L_DoString(string s)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            int ret = LuaAPI.luaL_loadstring(m_lua, s);
            if (ret != 0)
            {
                return ThreadStatus.LUA_ERRRUN;
            }

            ret = LuaAPI.lua_pcall(m_lua, 0, LuaAPI.LUA_MULTRET, 0);
            if (ret != 0)
            {
                return ThreadStatus.LUA_ERRRUN;
            }

            return ThreadStatus.LUA_OK;
        }

        public int L_Error(string fmt, params object[] args)
        {
            throw new NotImplementedException();
        }

        public bool L_GetMetaField(int index, string method)
        {
            throw new NotImplementedException();
        }

        

        public int L_GetSubTable(int index, string fname)
        {
            throw new NotImplementedException();
        }

        public string L_Gsub(string src, string pattern, string rep)
        {
            throw new NotImplementedException();
        }

        public ThreadStatus L_LoadBuffer(string s, string name)
        {
            throw new NotImplementedException();
        }

        public ThreadStatus L_LoadBufferX(string s, string name, string mode)
        {
            throw new NotImplementedException();
        }

        public ThreadStatus L_LoadBytes(byte[] bytes, string name)
        {
            throw new NotImplementedException();
        }

        public ThreadStatus L_LoadFile(string filename)
        {
            throw new NotImplementedException();
        }

        public ThreadStatus L_LoadFileX(string filename, string mode)
        {
            throw new NotImplementedException();
        }

        public ThreadStatus L_LoadString(string s)
        {
            throw new NotImplementedException();
        }

        public void L_OpenLibs()
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            LuaAPI.luaL_openlibs(m_lua);
        }

        public int L_OptInt(int narg, int def)
        {
            throw new NotImplementedException();
        }

        public string L_OptString(int narg, string def)
        {
            throw new NotImplementedException();
        }
        
        /// <summary>
        /// Pops the top value and stores it in the table at index t, returning the integer key that
        /// refers to it. Pair each call with L_Unref on the same table to release the slot.
        /// </summary>
        public int L_Ref(int t)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            int refid = LuaAPI.luaL_ref(m_lua, t);
            return refid;
        }

        public void L_RequireF(string moduleName, CSharpFunctionDelegate openFunc,
                               bool @global)
        {
            throw new NotImplementedException();
        }

        public void L_Traceback(ILuaState otherLua, string msg, int level)
        {
            throw new NotImplementedException();
        }

        public string L_TypeName(int index)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Releases a key obtained from L_Ref on the same table, so luaL_ref may hand that key out
        /// again later.
        /// </summary>
        public void L_Unref(int t, int reference)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            LuaAPI.luaL_unref(m_lua, t, reference);
        }
        
        public void L_Where(int level)
        {
            throw new NotImplementedException();
        }
        
        /// <summary>
        /// The single native entry point for every function pushed by PushCSharpFunction or
        /// PushCSharpClosure. It finds out which delegate to run from the closure's first upvalue
        /// and returns that delegate's result count to Lua.
        /// </summary>
        private static int Lua_DispatchFun(IntPtr L)
        {
            CSharpFunctionDelegate oo;
            int ret;
            try
            {
                // -10003 equals UpvalueIndex(0), the slot where both push methods place the
                // GCHandle pointer as the first upvalue.
                IntPtr userData = LuaAPI.lua_touserdata(L, -10003);
                oo = (CSharpFunctionDelegate)GCHandle.FromIntPtr(userData).Target;
                
                // If Final has cleared the state, the delegate is skipped and 0 tells Lua that no
                // results were returned.
                if (m_GlobalLuaState.m_lua != IntPtr.Zero)
                {
                    // the function works on the stack of the thread that called it (a coroutine has its own)
                    IntPtr main = m_GlobalLuaState.m_lua;
                    // The delegate only ever sees m_GlobalLuaState, so its m_lua is pointed at L
                    // for the duration of the call. The finally block restores the previous
                    // pointer even when the delegate throws, and this keeps nested dispatches
                    // unwinding correctly.
                    m_GlobalLuaState.m_lua = L;
                    try
                    {
                        ret = oo(m_GlobalLuaState);
                    }
                    finally
                    {
                        m_GlobalLuaState.m_lua = main;
                    }
                }
                else
                {
                    ret = 0;
                }
                
            }
            catch (Exception ex)
            {
                // Rethrows with the original exception text followed by the handle pointer taken
                // from the upvalue, which identifies the delegate that failed.
                throw new Exception(string.Format("{0}\n{1}", ((object)ex).ToString(), (object)LuaAPI.lua_touserdata(L, -10003)));
            }
            return ret;
        }

        /// <summary>
        /// Lua calls this with its error message on top of the stack; that message is carried into
        /// the C# exception.
        /// </summary>
        private static int Lua_Panic(IntPtr lua)
        {
            string mm = LuaAPI.lua_tostring(lua, -1);
            throw new Exception(string.Format("Lua Panic {0}", mm));
        }

        /// <summary>
        /// Uses luaL_getn, so the result follows that call's length rules. RawLen goes through
        /// lua_strlen instead.
        /// </summary>
        public int Len(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            int oo = LuaAPI.luaL_getn(m_lua, index);
            return oo;
        }

        public void NewTable()
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

          	LuaAPI.lua_createtable(m_lua, 0, 0);
        }

        /// <summary>
        /// Pops a key and pushes the next key/value pair of the table at index. Start with nil
        /// pushed. On false, nothing is pushed and iteration is over.
        /// </summary>
        public bool Next(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            return LuaAPI.lua_next(m_lua, index) != 0;
        }

        /// <summary>
        /// Every nonzero status from lua_pcall collapses into LUA_ERRRUN, so the specific error
        /// kind is lost. On failure, the error message sits on the stack in place of the results.
        /// </summary>
        public ThreadStatus PCall(int numArgs, int numResults, int errFunc)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            int ret = LuaAPI.lua_pcall(m_lua, numArgs, numResults, errFunc);
            if (ret != 0)
            {
                return ThreadStatus.LUA_ERRRUN;
            }

            return ThreadStatus.LUA_OK;
        }
        
        public ThreadStatus PCallK(int numArgs, int numResults, int errFunc,
                                    int context, CSharpFunctionDelegate continueFunc)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A negative count is made positive and reported through luaL_error before the settop
        /// runs.
        /// </summary>
        public void Pop(int n)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            if (n < 0)
            {
                n = -n;
                LuaAPI.luaL_error(m_lua, "pop n is negtive");
            }

            // A negative settop index drops values from the top: for n = 2, settop(-3) keeps
            // everything below the two top values. Pop(0) therefore becomes settop(-1), which
            // changes nothing.
            LuaAPI.lua_settop(m_lua, (-n) - 1);
        }

        public void PushBoolean(bool b)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            LuaAPI.lua_pushboolean(m_lua, b);
        }

        public void PushClosure(LuaAPI.lua_CFunction f, int n)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

          	LuaAPI.lua_pushcclosure(m_lua, f, n);
        }

        /// <summary>
        /// Turns the delegate plus the n values currently on top into one Lua closure. The returned
        /// handle keeps the delegate alive and must remain allocated while Lua can call the
        /// closure; this class never frees it.
        /// </summary>
        public GCHandle PushCSharpClosure(CSharpFunctionDelegate f, int n)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

          	GCHandle oo = GCHandle.Alloc(f);
            IntPtr ptr = GCHandle.ToIntPtr(oo);
            LuaAPI.lua_pushlightuserdata(m_lua, ptr);
            // With n = 2 and the stack [a, b, h], inserting at -3 gives [h, a, b], so the handle
            // becomes upvalue 1 where the dispatcher looks for it. Inside the delegate, a and b
            // are then reached with UpvalueIndex(1) and UpvalueIndex(2).
            LuaAPI.lua_insert(m_lua, -(n + 1));
            LuaAPI.lua_pushcclosure(m_lua, s_DispatchFun, n + 1);
            return oo;
        }

        /// <summary>
        /// Same as PushCSharpClosure with n = 0: the handle is the closure's only upvalue. The
        /// caller keeps the returned GCHandle and owns its release.
        /// </summary>
        public GCHandle PushCSharpFunction(CSharpFunctionDelegate f)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            GCHandle oo = GCHandle.Alloc(f);
            IntPtr ptr = GCHandle.ToIntPtr(oo);
            LuaAPI.lua_pushlightuserdata(m_lua, ptr);
            LuaAPI.lua_pushcclosure(m_lua, s_DispatchFun, 1);

            return oo;
        }

        public void PushGlobalTable()
        {
            throw new NotImplementedException();
        }

        public void PushInteger(int n)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            LuaAPI.luaL_pushinteger32(m_lua, n);
        }

        /// <summary>
        /// Lua receives the GCHandle's pointer, not the object itself. ToObject and ToUserData
        /// convert that pointer back, and the caller must keep the returned handle allocated for as
        /// long as Lua holds the value.
        /// </summary>
        public GCHandle PushLightUserData(object o)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            GCHandle oo = GCHandle.Alloc(o);
            IntPtr ptr = GCHandle.ToIntPtr(oo);
            LuaAPI.lua_pushlightuserdata(m_lua, ptr);

            return oo;
        }

        public void PushNil()
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            LuaAPI.lua_pushnil(m_lua);
        }

        public void PushNumber(double n)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            LuaAPI.lua_pushnumber(m_lua, n);
        }

        public void PushString(string s)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            LuaAPI.lua_pushstring(m_lua, s);
        }

        public void PushLString(IntPtr p, int size)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

          	LuaAPI.lua_pushlstring(m_lua, p, size);
        }

        public bool PushThread()
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            throw new NotImplementedException();
        }

        public void PushUInt64(ulong o)
        {
            LuaStackeCheck.IsInCheck();
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            throw new NotImplementedException();
        }
        
        public void PushValue(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            LuaAPI.lua_pushvalue(m_lua, index);
        }

        public bool RawEqual(int index1, int index2)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            return LuaAPI.lua_rawequal(m_lua, index1, index2) != 0;
        }

        public void RawGet(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            LuaAPI.lua_rawget(m_lua, index);
        }

        public void RawGetI(int index, int n)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            LuaAPI.lua_rawgeti(m_lua, index, n);
        }

        public int RawLen(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            return LuaAPI.lua_strlen(m_lua, index);
        }

        public void RawSet(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            LuaAPI.lua_rawset(m_lua, index);
        }

        public void RawSetI(int index, int n)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            LuaAPI.lua_rawseti(m_lua, index, n);
        }

        public void Remove(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            LuaAPI.lua_remove(m_lua, index);
        }

        public void Replace(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            LuaAPI.lua_replace(m_lua, index);
        }

        public ThreadStatus Resume(ILuaState from, int numArgs)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            throw new NotImplementedException();
        }

        public void SetField(int index, string key)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            LuaAPI.lua_setfield(m_lua, index, key);
        }

        public void SetGlobal(string name)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            LuaAPI.lua_setglobal(m_lua, name);
        }
        
        public void SetMetaTable(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            LuaAPI.lua_setmetatable(m_lua, index);
        }
        
        public void SetTable(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            
          	LuaAPI.lua_settable(m_lua, index);
        }

        public void SetTop(int top)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            LuaAPI.lua_settop(m_lua, top);
        }

        public string SetUpvalue(int funcIndex, int n)
        {
            throw new NotImplementedException();
        }

        public bool ToBoolean(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            return LuaAPI.lua_toboolean(m_lua, index);
        }

        /// <summary>
        /// The value is read as a double and then truncated toward zero by the cast, so 3.9 gives 3
        /// and -3.9 gives -3.
        /// </summary>
        public int ToInteger(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            double num = LuaAPI.lua_tonumber(m_lua, index);
            if (EnableException)
            {
                // When EnableException is on, a value such as 3e9 throws InvalidCastException
                // instead of being cast. When it is off, no range check is done.
                if (num > int.MaxValue || num < int.MinValue)
                {
                    throw new InvalidCastException("ToIneger:" + num);
                }
            }
            return (int)num;
        }

        public double ToNumber(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            return LuaAPI.lua_tonumber(m_lua, index);
        }

        /// <summary>
        /// Assumes any non-null pointer at the index is a GCHandle pointer produced by
        /// PushLightUserData.
        /// </summary>
        public object ToObject(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            IntPtr oo = LuaAPI.lua_topointer(m_lua, index);
            // lua_topointer gives zero for values that have no pointer form, such as nil, numbers
            // and strings, and those map to null.
            if (oo == IntPtr.Zero)
            {
                return null;
            }

            GCHandle oo1 = (GCHandle)oo;

            object o = oo1.Target;
  
            return o;
        }

        public string ToString(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            string str = LuaAPI.lua_tostring(m_lua, index);
            return str;
        }

        /// <summary>
        /// The returned pointer refers to Lua-owned bytes, with len set to their count. It stays
        /// meaningful only while the string value remains reachable in Lua; PushLString is the
        /// matching push.
        /// </summary>
        public IntPtr ToLString(int index, out int len)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            return LuaAPI.lua_tolstring(m_lua, index, out len);
        }

        public ILuaState ToThread(int index)
        {
            throw new NotImplementedException();
        }

        public ulong ToUInt64(int index)
        {
            throw new NotImplementedException();
        }

        public ulong ToUInt64X(int index, out bool isnum)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the handle without reading its target. Note that the zero-pointer exception
        /// raised inside the try is caught by the handler below and wrapped a second time.
        /// </summary>
        public GCHandle ToUserData(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }

            try
            {
                IntPtr oo = LuaAPI.lua_topointer(m_lua, index);
                if (oo != IntPtr.Zero)
                {
                    return (GCHandle)oo;
                }
                throw new ErrorInvokingException(string.Format("LuaAPI.lua_topointer error: {0}, {1}, {2}", GetType().ToString(), m_lua, index),
                           LuaAPI.lua_topointer(m_lua, index));
            }
            catch (Exception ex)
            {
                // Every failure leaves as ErrorInvokingException, carrying the original exception
                // text and the pointer read again from the same index.
                throw new ErrorInvokingException(ex.ToString(),
                           LuaAPI.lua_topointer(m_lua, index));
            }
        }

        public LuaType Type(int index)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            return LuaAPI.lua_type(m_lua, index);
        }

        public string TypeName(LuaType t)
        {
            if (m_lua == IntPtr.Zero)
            {
                throw new StateCloseException();
            }
            return LuaAPI.lua_typename(m_lua, t);
        }

        /// <summary>
        /// Maps a zero-based upvalue slot to the pseudo-index used by the native API: i = 0 gives
        /// -10003, which is where the dispatcher reads the delegate handle, and i = 1 gives -10004.
        /// </summary>
        public int UpvalueIndex(int i)
        {
            return -10002 - (i + 1);
        }

        public void XMove(ILuaState to, int n)
        {
            throw new NotImplementedException();
        }

        public int Yield(int numResults)
        {
            throw new NotImplementedException();
        }

        public int YieldK(int numResults, int context,
                           CSharpFunctionDelegate continueFunc)
        {
            throw new NotImplementedException();
        }
    }
}
