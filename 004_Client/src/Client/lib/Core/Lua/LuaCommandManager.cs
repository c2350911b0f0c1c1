/*
 * Bridges C# and a Lua-side singleton table. ManualRegister adds one Lua-callable function and
 * hooks engine widget clicks and render-texture releases into handlers here. The Call_ methods
 * share one stack pattern: push the table, fetch a named function from it, push the table again as
 * the first argument, push the arguments, call in protected mode, read any results, then pop what
 * remains so the stack ends where it began. Lua reports commands back through Lua_RecieveCommand,
 * which fans them out to the static listener list that AddMessageListener fills.
 */
using UnityEngine;
using UniLua;
using System.Collections.Generic;
using Engine.Utility;
using Engine;
using Game.Common;
using Network.CommonType;
using System;
using Engine.CALTENO;
using static Game.Common.NetLog;

    /// <summary>
    /// Has no instance fields; its only state is the static listener list at the end of the class.
    /// </summary>
    public class LuaCommandManager : LuaSingleton<LuaCommandManager>
    {
        protected override void ManualRegister()
        {
            // Base registration runs first. RecieveCommand is then added under that name so
            // scripts can call back into C#.
            base.ManualRegister();       
            AddFunction("RecieveCommand", Lua_RecieveCommand);
            // Routes every widget click and every render-texture release in the engine to the
            // handlers below, so they only take effect once this registration has run.
            CALTENOWidget.SetClickCallback(Call_ClickButton);
            CALTENOTexture.SetReleaseRtCallback(Call_ReleaseRt);
        }



           
        /// <summary>
        /// Sends a command to the Lua function ExcuteCommand on this singleton's table, with the
        /// command type and the extra values as arguments; no result is read.
        /// </summary>
        public void SendCommand(ECmdType cmdType, params object[] args)
        {
            // A null or empty argument list sends nothing, so a command with no extra values never
            // reaches Lua.
            if ( null == args )	//	检查数组？
                return;

            if ( 0 == args.Length )
                return;

            ILuaState lua = LibCore.GetLuaContex().Lua;
            // 获取表
            PushThis();
            // table, 压入函数名in
            lua.PushString("ExcuteCommand");

            // The stack is now [table, table.ExcuteCommand], and either value may be nil.
            lua.GetTable(-2);

            // 判断变量类型是否正确
            if (lua.Type(-1) != LuaType.LUA_TFUNCTION)
            {
                Debug.LogWarning("not found ExcuteCommand function in lua script. can't send command.");
                // Pops the non-function value and the table, which leaves the stack as it was
                // before the call.
                lua.Pop(2);
                return;
            }

            // 压入table
            lua.PushValue(-2);
            // The table goes first so Lua receives it as self, then the command type as an
            // integer, then each extra value. SendCommand(cmd, 7, "x") therefore passes 2 + 2 = 4
            // arguments.
            lua.PushInteger((int)cmdType);

            //  压入参数
            for ( int i = 0; i < args.Length; i++ )
            {
                // PushObject always pushes exactly one value, so the count of 2 + args.Length
                // stays correct even for unsupported types.
                PushObject(lua, args[i]);
            }

            // 计算要传参数的数量
            int argNum = 2 + args.Length;
            
            // 计算要弹出的参数
            if (lua.PCall(argNum, 0, 0) != ThreadStatus.LUA_OK)
            {
                // On failure PCall leaves one error value in place of the function and its
                // arguments. That value is logged and popped here, and the table beneath it is
                // popped after the if.
                Debug.LogError(lua.ToString(-1));
                lua.Pop(1);
            }

            // 执行完成后，弹出table,为了平栈，执行前(-2)，执行后(-1)，
            lua.Pop(1);
        }

        /// <summary>
        /// Called from Lua. Reads stack slots 2, 3 and 4 as the command type and two integers,
        /// passes them to every listener, and returns no values to Lua.
        /// </summary>
        [MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        public static int Lua_RecieveCommand(System.IntPtr nPtr)
        {
            // Slot 1 is never read: the pre-increment moves index to 2 before the first read.
            int index = 1;
            ECmdType cmdType = (ECmdType)_Lua.L_CheckInteger(++index);
            int arg0 = _Lua.L_CheckInteger(++index);
            int arg1 = _Lua.L_CheckInteger(++index);

            for (int i = 0; i < m_MsgListeners.Count; i++ )
            {
                // Listeners run synchronously in the order they were added. Because the list is
                // static, every registered listener receives every command.
                m_MsgListeners[i](((int)cmdType), arg0, arg1);
            }
            return 0;
        }


        /// <summary>
        /// Maps a boxed value to Lua by its exact runtime type: int, float, string and bool are
        /// pushed as such, and null becomes nil. Any other type, such as a boxed double 1.5 or a
        /// long, is pushed as nil and a warning is logged.
        /// </summary>
        private void PushObject(ILuaState state, object value)
        {	
            if (value == null)
                state.PushNil();
            else if(value is int)
                state.PushInteger((int)value);
            else if(value is float)
                state.PushNumber((float)value);
            else if (value is string)
                state.PushString((string)value);
            else if (value is bool)
                state.PushBoolean((bool)value);
            else
            {
                state.PushNil();
                GameLog.LogWarning(string.Format("LuaCommandManager:PushObject, unsurport type:{0}", value.GetType()));
            }
        }

        // 加入消息监听
        public bool AddMessageListener(Action<int, int, int> listener)
        {
            // Returns false for null or for a delegate already in the list, and true once the
            // listener is added. Contains uses delegate equality, so the same method on the same
            // target is kept only once.
            if ( null == listener )
                return false;

            // 重复
            if ( m_MsgListeners.Contains(listener) )
                return false;

            m_MsgListeners.Add(listener);
            return true;
        }

        // 清空所有监听
        public void ClearAllMessageListeners()
        {
            // Removes every listener, including ones added by other callers, because the list is
            // static.
            m_MsgListeners.Clear();
        }

        /// <summary>
        /// Calls ResetGame with only the table as self and reads no results.
        /// </summary>
        public void Call_ResetGame()
        {
            ILuaState lua = LibCore.GetLuaContex().Lua;
            // 获取表
            PushThis();
            lua.PushString("ResetGame");

            lua.GetTable(-2);

            // 判断变量类型是否正确
            if( lua.Type(-1) != LuaType.LUA_TFUNCTION )
            {
                Debug.LogWarning("not found OnButtonClick function in lua script.");
                lua.Pop(2);
                return;
            }

            // 压入table
            lua.PushValue(-2);

            // 计算要传参数的数量
            int argNum = 1;

            // 计算要弹出的参数
            if (lua.PCall(argNum, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError(lua.ToString(-1));
                lua.Pop(1);
            }

            // 执行完成后，弹出table,为了平栈，执行前(-2)，执行后(-1)，
            lua.Pop(1);
        }


        /// <summary>
        /// Calls OnButtonClick with six arguments: the table as self, the widget's own Lua object
        /// or nil, the real time since startup in seconds, and the widget's world position x, y and
        /// z.
        /// </summary>
        public void Call_ClickButton(CALTENOWidget calteno)
        {
            ILuaState lua = LibCore.GetLuaContex().Lua;
            // 获取表
            PushThis();
            lua.PushString("OnButtonClick");

            lua.GetTable(-2);

            // 判断变量类型是否正确
            if( lua.Type(-1) != LuaType.LUA_TFUNCTION )
            {
                Debug.LogWarning("not found OnButtonClick function in lua script.");
                lua.Pop(2);
                return;
            }

            // 压入table
            lua.PushValue(-2);
            // 压入参数
            // ui id

            if( null == calteno )
            {
                lua.PushNil();
            }
            else
            {
                // The widget pushes its own Lua representation as the second argument.
                calteno.PushThis();
            }

            //push param
            lua.PushNumber(Time.realtimeSinceStartup);
            
            // When the widget is null, three zeros stand for the position, which keeps the
            // argument count at six.
            Transform trans = null == calteno ? null : calteno.transform;
            if ( null == trans )
            {
                lua.PushNumber(0);
                lua.PushNumber(0);
                lua.PushNumber(0);
            }
            else
            {
                lua.PushNumber(trans.position.x);
                lua.PushNumber(trans.position.y);
                lua.PushNumber(trans.position.z);
            }

            // 计算要传参数的数量
            int argNum = 6;

            // 计算要弹出的参数
            if (lua.PCall(argNum, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError(lua.ToString(-1));
                lua.Pop(1);
            }

            // 执行完成后，弹出table,为了平栈，执行前(-2)，执行后(-1)，
            lua.Pop(1);
        }

        /// <summary>
        /// Unlike the other calls, this one looks up the global table RtManager and passes it as
        /// self along with the texture's Lua wrapper.
        /// </summary>
        public void Call_ReleaseRt(CALTENOTexture calteno)
        {
            // Does nothing when there is no widget, no Lua wrapper, or the wrapper holds no
            // texture.
            if (null == calteno || null == calteno.LuaRenderTexture)
                return;

            RenderTexture rt = calteno.LuaRenderTexture.GetTexture();
            if ( null == rt )
                return;

            ILuaState lua = LibCore.GetLuaContex().Lua;

            //查找Lua表
            lua.GetGlobal("RtManager");

            if (lua.Type(-1) != LuaType.LUA_TTABLE)
            {
                Debug.LogError(string.Format("@ table name: {0} not in lua!", "RtManager"));
                // Only the non-table value is on the stack here, so one pop restores it.
                lua.Pop(1);
                return;
            }

            //  找到函数
            lua.PushString("ReleaseRt");
            lua.GetTable(-2);
            if ( LuaType.LUA_TFUNCTION != lua.Type(-1) )
            {
                // Returns silently when ReleaseRt is missing. The wrapper then stays attached and
                // the main texture is not reset.
                lua.Pop(2);
                return ;
            }


            // 压入参数
            //压入manager
            lua.PushValue(-2);
            calteno.LuaRenderTexture.PushThis();

            // 计算要传参数的数量
            int argNum = 2;
            // 计算要弹出的参数
            if ( lua.PCall(argNum, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError(lua.ToString(-1));
                lua.Pop(1);
            }

            // 执行完成后，弹出table,为了平栈，执行前(-2)，执行后(-1)，
            lua.Pop(1);

            // Reached whether the Lua call succeeded or failed: the wrapper is detached and the
            // default texture is restored.
            calteno.LuaRenderTexture = null;

            //push 默认的texture
            calteno.ResetMainTexture();
        }
        /// <summary>
        /// Calls GetAccountInfo and asks for exactly eight results. Each field is set only when its
        /// result has the expected Lua type, otherwise it keeps its default. Returns a new UserInfo
        /// when no Lua state exists, and null when the function is missing or fails.
        /// </summary>
        public UserInfo Call_GetUserInfo()
        {
            if (null == LibCore.GetLuaContex() || null == LibCore.GetLuaContex().Lua)
                return new UserInfo();

            ILuaState lua = LibCore.GetLuaContex().Lua;
            // 获取表
            PushThis();
            // table, 压入函数名in
            lua.PushString("GetAccountInfo");

            lua.GetTable(-2);

            // 判断变量类型是否正确
            if (lua.Type(-1) != LuaType.LUA_TFUNCTION)
            {
                Debug.LogWarning("not found GetEntitySkills function in lua script. ");
                lua.Pop(2);
                return null;
            }

            // 压入table
            lua.PushValue(-2);

            // 计算要传参数的数量
            int argNum = 8;

            // 计算要弹出的参数
            if (lua.PCall(1, argNum, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError(lua.ToString(-1));
                lua.Pop(1);
            }
            else
            {
                UserInfo info = new UserInfo();
                // The eight results sit at -8 through -1: serverAddr at -8, userId -7, userName
                // -6, password -5, roleId -4, level -3, serverId -2 and channelId -1.
                int arg = -argNum;
                if (lua.Type(arg) == LuaType.LUA_TSTRING)
                    info.serverAddr = lua.L_CheckString(arg);
                arg++;
                // Numbers are read as doubles and cast, so a fractional value such as 12.9 becomes
                // 12.
                if (lua.Type(arg) == LuaType.LUA_TNUMBER)
                    info.userId = (long)lua.L_CheckNumber(arg);
                arg++;
                if ( lua.Type(arg) == LuaType.LUA_TSTRING )
                    info.userName = lua.L_CheckString(arg);
                arg++;
                if (lua.Type(arg) == LuaType.LUA_TSTRING)
                    info.password = lua.L_CheckString(arg);
                arg++;
                if (lua.Type(arg) == LuaType.LUA_TNUMBER)
                    info.roleId = (long)lua.L_CheckNumber(arg);
                arg++;
                if (lua.Type(arg) == LuaType.LUA_TNUMBER)
                    info.level = (int)lua.L_CheckNumber(arg);
                arg++;
                if (lua.Type(arg) == LuaType.LUA_TNUMBER)
                    info.serverId = (int)lua.L_CheckNumber(arg);
                arg++;
                if (lua.Type(arg) == LuaType.LUA_TNUMBER)
                    info.channelId = (int)lua.L_CheckNumber(arg);

                // Pops the eight results and the table beneath them.
                lua.Pop(argNum + 1);
                return info;
            }

            // 执行完成后，弹出table,为了平栈，执行前(-2)，执行后(-1)，
            lua.Pop(1);
            return null;
        }

        /// <summary>
        /// Calls GetGameInfo in the same way, reading three string results at -3, -2 and -1 into
        /// the three version fields. Returns a new GameInfo when no Lua state exists, and null when
        /// the function is missing or fails.
        /// </summary>
        public GameInfo Call_GetGameInfo()
        {
            if (null == LibCore.GetLuaContex() || null == LibCore.GetLuaContex().Lua)
                return new GameInfo();

            ILuaState lua = LibCore.GetLuaContex().Lua;
            // 获取表
            PushThis();
            // table, 压入函数名in
            lua.PushString("GetGameInfo");

            lua.GetTable(-2);

            // 判断变量类型是否正确
            if (lua.Type(-1) != LuaType.LUA_TFUNCTION)
            {
                Debug.LogWarning("not found GetEntitySkills function in lua script. ");
                lua.Pop(2);
                return null;
            }

            // 压入table
            lua.PushValue(-2);

            // 计算要传参数的数量
            int argNum = 3;   //count

            // 计算要弹出的参数
            if (lua.PCall(1, argNum, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError(lua.ToString(-1));
                lua.Pop(1);
            }
            else
            {
                GameInfo info = new GameInfo();
                int arg = -argNum;
                if (lua.Type(arg) == LuaType.LUA_TSTRING)
                    info.defineVersion = lua.L_CheckString(arg);
                arg++;
                if (lua.Type(arg) == LuaType.LUA_TSTRING)
                    info.scriptVersion = lua.L_CheckString(arg);
                arg++;
                if ( lua.Type(arg) == LuaType.LUA_TSTRING )
                    info.assetVersion = lua.L_CheckString(arg);

                // Pops the three results plus the table.
                lua.Pop(argNum + 1);
                return info;
            }

            // 执行完成后，弹出table,为了平栈，执行前(-2)，执行后(-1)，
            lua.Pop(1);
            return null;
        }

       /// <summary>
       /// Calls EnterBattle with self and the battle id; no result is read.
       /// </summary>
       public void Call_EnterBattle(int battleID)
       {
           ILuaState lua = LibCore.GetLuaContex().Lua;
           // 获取表
           PushThis();
           // table, 压入函数名in
           lua.PushString("EnterBattle");
           lua.GetTable(-2);

           // 判断变量类型是否正确
           if (lua.Type(-1) != LuaType.LUA_TFUNCTION)
           {
               Debug.LogWarning("not found EnterBattle function in lua script. can't start battle.");
               lua.Pop(2);
               return;
           }

           // 压入table
           lua.PushValue(-2);
           //  压入参数
           lua.PushInteger(battleID);
           // 计算要传参数的数量
           int argNum = 2;
           // 计算要弹出的参数
           if (lua.PCall(argNum, 0, 0) != ThreadStatus.LUA_OK)
           {
               Debug.LogError(lua.ToString(-1));
               lua.Pop(1);
           }

           // 执行完成后，弹出table,为了平栈，执行前(-2)，执行后(-1)，
           lua.Pop(1);
       }


       /// <summary>
       /// Follows Call_EnterBattle but targets EnterEditorBattle.
       /// </summary>
       public void Call_EnterEditorBattle(int battleID)
       {
           ILuaState lua = LibCore.GetLuaContex().Lua;
           // 获取表
           PushThis();
           // table, 压入函数名in
           lua.PushString("EnterEditorBattle");
           lua.GetTable(-2);

           // 判断变量类型是否正确
           if( lua.Type(-1) != LuaType.LUA_TFUNCTION )
           {
               Debug.LogWarning("not found EnterEditorBattle function in lua script. can't start battle.");
               lua.Pop(2);
               return;
           }

           // 压入table
           lua.PushValue(-2);
           //  压入参数
           lua.PushInteger(battleID);
           // 计算要传参数的数量
           int argNum = 2;
           // 计算要弹出的参数
           if (lua.PCall(argNum, 0, 0) != ThreadStatus.LUA_OK)
           {
               Debug.LogError(lua.ToString(-1));
               lua.Pop(1);
           }

           // 执行完成后，弹出table,为了平栈，执行前(-2)，执行后(-1)，
           lua.Pop(1);
       }

        //  通过entity id 获得entity的技能列表
        public int[] Call_GetEntitySkills(int entityID)
        {
            // Passes self and the entity id, and asks for exactly four results. PCall pads missing
            // return values with nil, and each of the four is read with L_CheckInteger.
            ILuaState lua = LibCore.GetLuaContex().Lua;
            // 获取表
            PushThis();
            // table, 压入函数名in
            lua.PushString("GetEntitySkills");

            lua.GetTable(-2);

            // 判断变量类型是否正确
            if (lua.Type(-1) != LuaType.LUA_TFUNCTION)
            {
                Debug.LogWarning("not found GetEntitySkills function in lua script. ");
                lua.Pop(2);
                return null;
            }

            // 压入table
            lua.PushValue(-2);
            //  压入参数
            lua.PushInteger(entityID);
            // 计算要传参数的数量
            int argNum = 4;   //skills count

            // 计算要弹出的参数
            if (lua.PCall(2, argNum, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError(lua.ToString(-1));
                lua.Pop(1);
            }
            else
            {
                List<int> skills = new List<int>(argNum);
                for (int i = 0; i < argNum; i++)
                {
                    // As i runs from 0 to 3 the index runs from -4 to -1, so the array keeps the
                    // Lua return order.
                    skills.Add(lua.L_CheckInteger(-1 * argNum + i));
                }
                // Pops the four results and the table.
                lua.Pop(argNum + 1);

                return skills.ToArray();
            }

            // 执行完成后，弹出table,为了平栈，执行前(-2)，执行后(-1)，
            lua.Pop(1);
            return null;
        }

        /// <summary>
        /// Returns null without touching Lua when no context exists. Asks for exactly seven
        /// results, so a successful call always yields a seven-entry array.
        /// </summary>
        public int[] Call_GetEntityIdsByCamp(int camp)
        {
            if ( null == LibCore.GetLuaContex() )
                return null;

            ILuaState lua = LibCore.GetLuaContex().Lua;
            // 获取表
            PushThis();
            // table, 压入函数名in
            lua.PushString("GetEntityIdsByCamp");

            lua.GetTable(-2);

            // 判断变量类型是否正确
            if (lua.Type(-1) != LuaType.LUA_TFUNCTION)
            {
                Debug.LogWarning("not found GetEntityIdsByCamp function in lua script. ");
                lua.Pop(2);
                return null;
            }

            // 压入table
            lua.PushValue(-2);
            //push camp
            lua.PushInteger(camp);

            // 计算要传参数的数量
            int argNum = 7;

            // 计算要弹出的参数
            if (lua.PCall(2, argNum, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError(lua.ToString(-1));
                lua.Pop(1);
            }
            else
            {
                List<int> ids = new List<int>(argNum);
                for (int i = 0; i < argNum; i++)
                {
                    // As i runs from 0 to 6 the index runs from -7 to -1.
                    ids.Add(lua.L_CheckInteger(-1 * argNum + i));
                }
                lua.Pop(argNum + 1);

                return ids.ToArray();
            }

            // 执行完成后，弹出table,为了平栈，执行前(-2)，执行后(-1)，
            lua.Pop(1);
            return null;
        }

        /// <summary>
        /// Returns -1 when no context exists, the function is missing, or the call fails; otherwise
        /// returns the single integer result.
        /// </summary>
        public int Call_GetSpecPlayerEntityIDByCamp(int camp)
        {
            int id = -1;

            if (null == LibCore.GetLuaContex())
                return id;

            ILuaState lua = LibCore.GetLuaContex().Lua;
            // 获取表
            PushThis();
            // table, 压入函数名in
            lua.PushString("GetSpecPlayerEntityIDByCamp");

            lua.GetTable(-2);

            // 判断变量类型是否正确
            if (lua.Type(-1) != LuaType.LUA_TFUNCTION)
            {
                Debug.LogWarning("not found Call_GetSpecPlayerTypeIDByCamp function in lua script. ");
                lua.Pop(2);
                return id;
            }

            // 压入table
            lua.PushValue(-2);
            //push camp
            lua.PushInteger(camp);

            // 计算要传参数的数量
            int argNum = 1;

            // 计算要弹出的参数
            if (lua.PCall(2, argNum, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError(lua.ToString(-1));
                lua.Pop(1);
            }
            else
            {
                id = lua.L_CheckInteger(-1);
                // The result is popped here and the table after the if, so both paths leave the
                // stack balanced.
                lua.Pop(1);
            }

            // 执行完成后，弹出table,为了平栈，执行前(-2)，执行后(-1)，
            lua.Pop(1);
            return id;
        }

       // 获得entity的属性
       public int Call_GetEntityAttribute(int entityID, int attrIndex)
       {
           // Passes three arguments (self, entity id and attribute index) and returns the integer
           // result, or -1 when the function is missing or the call fails.
           ILuaState lua = LibCore.GetLuaContex().Lua;
           // 获取表
           PushThis();
           // table, 压入函数名in
           lua.PushString("GetEntityAttribute");

           lua.GetTable(-2);

           // 判断变量类型是否正确
           if (lua.Type(-1) != LuaType.LUA_TFUNCTION)
           {
               Debug.LogWarning("not found GetEntityAttribute function in lua script. ");
               lua.Pop(2);
               return -1;
           }

           // 压入table
           lua.PushValue(-2);
           //  压入参数
           lua.PushInteger(entityID);
           lua.PushInteger(attrIndex);
           // 计算要传参数的数量
           int argNum = 1;

           // 计算要弹出的参数
           if( lua.PCall(3, argNum, 0) != ThreadStatus.LUA_OK)
           {
               Debug.LogError(lua.ToString(-1));
               lua.Pop(1);
           }
           else
           {
               int val = lua.L_CheckInteger(-1);
               // Pops the result and the table in one step, because this path returns before the
               // final pop.
               lua.Pop(2);
               return val;
           }
               
           // 执行完成后，弹出table,为了平栈，执行前(-2)，执行后(-1)，
           lua.Pop(1);
           return -1;
       }

       /// <summary>
       /// Returns the Lua truth of the result. Only nil and false give false; any other value,
       /// including 0, gives true. Returns false when the function is missing or fails.
       /// </summary>
       public bool Call_IsCombineCaster(int skillID, int entityID)
       {
           ILuaState lua = LibCore.GetLuaContex().Lua;
           // 获取表
           PushThis();
           // table, 压入函数名in
           lua.PushString("IsCombineCaster");

           lua.GetTable(-2);

           // 判断变量类型是否正确
           if (lua.Type(-1) != LuaType.LUA_TFUNCTION)
           {
               Debug.LogWarning("not found GetEntityTypeID function in lua script. ");
               lua.Pop(2);
               return false;
           }

           // 压入table
           lua.PushValue(-2);
           //  压入参数
           lua.PushInteger(skillID);
           lua.PushInteger(entityID);
           // 计算要传参数的数量
           int argNum = 1;

           // 计算要弹出的参数
           if (lua.PCall(3, argNum, 0) != ThreadStatus.LUA_OK)
           {
               Debug.LogError(lua.ToString(-1));
               lua.Pop(1);
           }
           else
           {
               bool val = lua.ToBoolean(-1);
               lua.Pop(2);
               return val;
           }

           // 执行完成后，弹出table,为了平栈，执行前(-2)，执行后(-1)，
           lua.Pop(1);
           return false;
       }

       // 获得entity的类型id
       public int Call_GetEntityTypeID(int entityID)
       {
           // Returns the integer result, or -1 when GetEntityTypeID is missing or the call fails.
           ILuaState lua = LibCore.GetLuaContex().Lua;
           // 获取表
           PushThis();
           // table, 压入函数名in
           lua.PushString("GetEntityTypeID");

           lua.GetTable(-2);

           // 判断变量类型是否正确
           if (lua.Type(-1) != LuaType.LUA_TFUNCTION)
           {
               Debug.LogWarning("not found GetEntityTypeID function in lua script. ");
               lua.Pop(2);
               return -1;
           }

           // 压入table
           lua.PushValue(-2);
           //  压入参数
           lua.PushInteger(entityID);
           // 计算要传参数的数量
           int argNum = 1;

           // 计算要弹出的参数
           if (lua.PCall(2, argNum, 0) != ThreadStatus.LUA_OK)
           {
               Debug.LogError(lua.ToString(-1));
               lua.Pop(1);
           }
           else
           {
               int typeID = lua.L_CheckInteger(-1);
               lua.Pop(2);
               return typeID;
           }

           // 执行完成后，弹出table,为了平栈，执行前(-2)，执行后(-1)，
           lua.Pop(1);
           return -1;
       }


       // 获得entity的血
       public int Call_GetEntityHP(int entityID)
       {
           // Returns the integer result, or -1 when GetEntityHP is missing or the call fails.
           ILuaState lua = LibCore.GetLuaContex().Lua;
           // 获取表
           PushThis();
           // table, 压入函数名in
           lua.PushString("GetEntityHP");

           lua.GetTable(-2);

           // 判断变量类型是否正确
           if( lua.Type(-1) != LuaType.LUA_TFUNCTION )
           {
               Debug.LogWarning("not found GetEntityHP function in lua script. ");
               lua.Pop(2);
               return -1;
           }

           // 压入table
           lua.PushValue(-2);
           //  压入参数
           lua.PushInteger(entityID);
           // 计算要传参数的数量
           int argNum = 1;

           // 计算要弹出的参数
           if (lua.PCall(2, argNum, 0) != ThreadStatus.LUA_OK)
           {
               Debug.LogError(lua.ToString(-1));
               lua.Pop(1);
           }
           else
           {
               int hp = lua.L_CheckInteger(-1);
               lua.Pop(2);
               return hp;
           }

           // 执行完成后，弹出table,为了平栈，执行前(-2)，执行后(-1)，
           lua.Pop(1);
           return -1;
       }


       // 获得entity的魔法
       public int Call_GetEntityMP(int entityID)
       {
           // Returns the integer result, or -1 when GetEntityMP is missing or the call fails.
           ILuaState lua = LibCore.GetLuaContex().Lua;
           // 获取表
           PushThis();
           // table, 压入函数名in
           lua.PushString("GetEntityMP");

           lua.GetTable(-2);

           // 判断变量类型是否正确
           if (lua.Type(-1) != LuaType.LUA_TFUNCTION)
           {
               Debug.LogWarning("not found GetEntityMP function in lua script. ");
               lua.Pop(2);
               return -1;
           }

           // 压入table
           lua.PushValue(-2);
           //  压入参数
           lua.PushInteger(entityID);
           // 计算要传参数的数量
           int argNum = 1;

           // 计算要弹出的参数
           if (lua.PCall(2, argNum, 0) != ThreadStatus.LUA_OK)
           {
               Debug.LogError(lua.ToString(-1));
               lua.Pop(1);
           }
           else
           {
               int hp = lua.L_CheckInteger(-1);
               lua.Pop(2);
               return hp;
           }

           // 执行完成后，弹出table,为了平栈，执行前(-2)，执行后(-1)，
           lua.Pop(1);
           return -1;
       }


       // 获得entity的名字
       public string Call_GetEntityName(int entityID)
       {
           // An id of -1 is turned away before Lua is touched and yields null.
           if (entityID == -1)
               return null;
           
           ILuaState lua = LibCore.GetLuaContex().Lua;
           // 获取表
           PushThis();
           // table, 压入函数名in
           lua.PushString("GetEntityName");
           lua.GetTable(-2);

           // 判断变量类型是否正确
           if (lua.Type(-1) != LuaType.LUA_TFUNCTION)
           {
               Debug.LogWarning("not found GetEntityMP function in lua script. ");
               lua.Pop(2);
               return null;
           }

           // 压入table
           lua.PushValue(-2);
           //  压入参数
           lua.PushInteger(entityID);
           // 计算要传参数的数量
           int argNum = 1;

           // 计算要弹出的参数
           if (lua.PCall(2, argNum, 0) != ThreadStatus.LUA_OK)
           {
               Debug.LogError(lua.ToString(-1));
               lua.Pop(1);
           }
           else
           {
               // Reads the single result with L_CheckString.
               string strName = lua.L_CheckString(-1);
               lua.Pop(2);
               return strName;
           }

           // 执行完成后，弹出table,为了平栈，执行前(-2)，执行后(-1)，
           lua.Pop(1);
           return null;
       }
    

       // 战斗是否正在运行中
        public bool Call_IsBattleRunning()
        {
            // Starts as false and stays false when IsBattleRunning is missing or the call fails.
            bool isRunning = false;

            ILuaState lua = LibCore.GetLuaContex().Lua;
            // 获取表
            PushThis();
            // table, 压入函数名in
            lua.PushString("IsBattleRunning");
            lua.GetTable(-2);

            // 判断变量类型是否正确
            if (lua.Type(-1) != LuaType.LUA_TFUNCTION)
            {
                Debug.LogWarning("not found IsBattleRunning function in lua script. ");
                lua.Pop(2);
                return false;
            }

            // 压入table
            lua.PushValue(-2);
            int argNum = 1;

            // 计算要弹出的参数
            if (lua.PCall(1, argNum, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError(lua.ToString(-1));
                lua.Pop(1);
            }
            else
            {
                isRunning = lua.ToBoolean(-1);
                lua.Pop(1);
            }

            // 执行完成后，弹出table,为了平栈，执行前(-2)，执行后(-1)，
            lua.Pop(1);
            return isRunning;
        }


       /// <summary>
       /// Static, so the static Lua_RecieveCommand and every caller of AddMessageListener share
       /// this one list.
       /// </summary>
       private static List<Action<int, int, int>> m_MsgListeners = new List<Action<int,int,int>>();

    }
