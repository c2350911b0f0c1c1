/*
 * Shows a sequence of strings in a UI label one after another, each for its own number of seconds,
 * driven from Lua. Print copies a text table and a time table into arrays and shows the first
 * entry. OnUpdate counts down the current entry's time and calls NextText to advance. Once every
 * entry has been shown, NextText clears the label, drops the arrays and calls the Lua function
 * stored by SetOnFinish. ResetToBeginning and TryFinishTyper instead drive a TypewriterEffect on
 * the same GameObject, which they look up when called.
 */
using UnityEngine;
using UniLua;


namespace Engine.CALTENO
{
    public class CALTENOPrinterLabel : CALTENOLabel
    {
        string[] m_TotalText;
        float[] m_Timers;
        float m_CurTimer = 0;
        int m_CurTextIndex = 0;
        /// <summary>
        /// Lua registry reference to the finish callback; 0 means none is set.
        /// </summary>
        int m_ptfOnFinish = 0;
        TypewriterEffect m_typewriterEffect;

        protected override void ManualRegister()
        {
            base.ManualRegister();
            AddFunction("Print", Lua_Print);
            AddFunction("SetOnFinish", Lua_SetOnFinish);
            AddFunction("ResetToBeginning", Lua_ResetToBeginning);
            AddFunction("TryFinishTyper", Lua_TryFinishTyper);
        }

        protected override void ManualUnRegister()
        {
            // The finish callback's registry reference goes to LuaObject.UnBind before the base
            // class tears down its own bindings.
            LuaObject.UnBind(ref m_ptfOnFinish);
            base.ManualUnRegister();
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_ResetToBeginning(System.IntPtr l)
        {
            CALTENOPrinterLabel self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOPrinterLabel;
            if (self == null)
                return 0;

            return self.ResetToBeginning(l);
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_Print(System.IntPtr l)
        {
            CALTENOPrinterLabel self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOPrinterLabel;
            if ( self == null )
                return 0;

            // Argument 1 is the label itself, argument 2 must be the text table and argument 3 the
            // table of display times in seconds.
            if( !LuaObject._Lua.IsTable(2) )
            {
                Debug.LogWarning("Print first Parameter should be a table");
                return 0;
            }

            if( !LuaObject._Lua.IsTable(3) )
            {
                Debug.LogWarning("Print second Parameter should be a table");
                return 0;
            }

            int totalLen = LuaObject._Lua.Len ( 2 );
            int timeLen = LuaObject._Lua.Len ( 3 );
            // Fewer times than texts is allowed because the missing times stay 0, but more times
            // than texts is rejected.
            if ( timeLen > totalLen )
            {
                Debug.LogWarning("Print time table bigger then text table");
                return 0;
            }

            // A non-string entry is logged and left as null in the array, and it is still shown in
            // its turn.
            self.m_TotalText = new string[totalLen];
            for( int i = 1 ; i <= totalLen ; ++i )
            {
                LuaObject._Lua.PushInteger(i);
                LuaObject._Lua.GetTable(2);

                if( !LuaObject._Lua.IsString(-1) )
                {
                    Debug.LogWarning("Printer label text should be string");
                    LuaObject._Lua.Pop(1);
                }
                else
                {
                    string ttt = LuaObject._Lua.ToString(-1);
                    self.m_TotalText[ i - 1] = ttt;
                    LuaObject._Lua.Pop(1);
                }
            }

            // The array is sized by the text count, not the time count. With texts {"a","b","c"}
            // and times {1,2} it becomes [1,2,0], so "c" stays up only until the next OnUpdate.
            self.m_Timers = new float[totalLen];
            for ( int i = 1 ; i <= timeLen ; ++i )
            {
                LuaObject._Lua.PushInteger(i);
                LuaObject._Lua.GetTable(3);

                if ( LuaObject._Lua.Type (-1) != LuaType.LUA_TNUMBER )
                {
                    Debug.LogWarning("Printer label time should be number");
                    LuaObject._Lua.Pop(1);
                }
                else
                {
                    self.m_Timers[i - 1] = (float)LuaObject._Lua.ToNumber(-1); 
                    LuaObject._Lua.Pop (1);
                }
            }

            // Restarting at index 0 lets a new Print replace a sequence that is still running.
            self.m_CurTimer = 0;
            self.m_CurTextIndex = 0;
            self.NextText();
            return 0;
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            // m_TotalText is null before the first Print and again after the last entry, so the
            // label stays idle in both cases.
            if ( m_TotalText == null || m_TotalText.Length == 0 )
                return;

            // The time is checked before it is reduced, so the switch happens on the first frame
            // after the countdown reaches 0 or below. An entry with time 2 is therefore shown for
            // slightly over 2 seconds.
            if (m_CurTimer <= 0)
            {
                NextText();
            }
            else
            {
                m_CurTimer -= Time.deltaTime;
            }
        }

        void NextText()
        {
            // An index past the end means every entry has been shown. Setting m_TotalText to null
            // stops OnUpdate from calling here again, so the callback runs once per Print.
            if ( m_CurTextIndex >= m_TotalText.Length)
            {
                _label.text = "";
                m_TotalText = null;
                if ( m_ptfOnFinish > 0)
                {
                    //call lua function
                    var lua = LibCore.GetLuaContex().Lua;
                    // Pushes the stored function from the registry and calls it with no arguments
                    // and no results. An error message left on the stack is logged and popped. The
                    // reference is kept, so the next Print sequence calls it again.
                    lua.RawGetI(LuaDef.LUA_REGISTRYINDEX, m_ptfOnFinish);
                    if ( lua.PCall(0, 0, 0) != ThreadStatus.LUA_OK)
                    {
                        Debug.LogWarning(lua.ToString(-1));
                        lua.Pop(1);
                    }
                }
                return;
            }

            // The countdown is loaded before the index advances, so the index always points at the
            // next entry to show.
            string text = m_TotalText[m_CurTextIndex];
            m_CurTimer = m_Timers[m_CurTextIndex];
            _label.text = text;
            ++m_CurTextIndex;
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_SetOnFinish(System.IntPtr l)
        {
            CALTENOPrinterLabel self = LuaObject.GetLuaObject(LuaObject._Lua,1) as CALTENOPrinterLabel;
            if ( self == null)
                return 0;

            // Any previous callback is released first, so passing something that is not a
            // function, such as nil, simply clears it.
            if (self.m_ptfOnFinish != 0)
            {
                LuaObject._Lua.L_Unref(LuaDef.LUA_REGISTRYINDEX, self.m_ptfOnFinish);
                self.m_ptfOnFinish = 0;
            }

            if( LuaObject._Lua.Type(2) == LuaType.LUA_TFUNCTION )
            {
                // L_Ref pops this copy and stores it in the registry, leaving argument 2 where it
                // was.
                LuaObject._Lua.PushValue(2);
                self.m_ptfOnFinish = LuaObject._Lua.L_Ref(LuaDef.LUA_REGISTRYINDEX);
            }

            return 0;
        }

        protected override int ResetToBeginning(System.IntPtr l)
        {
            // The component is looked up again on every call, and the result is cached for
            // TryFinishTyper.
            m_typewriterEffect = GetComponent<TypewriterEffect>();
            if (m_typewriterEffect == null)
            {
                Debug.Log("no m_typewriterEffect");
                return 0;
            }
            m_typewriterEffect.ResetToBeginning();
            return 0;
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaAPI.lua_CFunction))]
        private static int Lua_TryFinishTyper(System.IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOPrinterLabel;
            if (self == null)
                return 0;

            if(self.m_typewriterEffect == null)
            {
                self.m_typewriterEffect = self.GetComponent<TypewriterEffect>();
                if (self.m_typewriterEffect == null)
                {
                    Debug.Log("no m_typewriterEffect");
                    return 0;
                }
            }

            // Returns one boolean to Lua: whether the typewriter was still running before this
            // call. If it was, it is finished at once.
            LuaObject._Lua.PushBoolean(self.m_typewriterEffect.isActive);
            if (self.m_typewriterEffect.isActive)
                self.m_typewriterEffect.Finish(true);
            return 1;
        }
    }
}
