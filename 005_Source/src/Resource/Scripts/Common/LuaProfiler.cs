/*
 * Draws a debug-build overlay of Lua interpreter state and process memory. Each LateUpdate samples
 * the Lua stack depth and Lua heap size into fields that OnGUI then draws. LateUpdate also handles
 * the F4 to F7 hotkeys. F4 dumps and empties the Lua stack through a Lua function named
 * SerializeTableEx, F5 forces a full Lua garbage collection, F6 toggles a registry count taken
 * from a Lua function named CountRegistry, and F7 toggles Unity memory statistics. Lua is reached
 * only through GetLuaState, so nothing is sampled until the Lua core reports itself initialized.
 */
using UnityEngine;
using System;
using System.Collections;
using UniLua;

public class LuaProfiler : MonoBehaviour
{
    /// <summary>
    /// The red style marks readings that need attention, such as a non-empty stack; style2 is green
    /// for ordinary readings.
    /// </summary>
    private GUIStyle style1;
    private GUIStyle style2;

    public bool m_ShowMemory = false;

    private float memory = 0.0f;

    /// <summary>
    /// This is the Lua stack depth after the frame's scripts have run. A value above zero means
    /// values remained on the stack, and OnGUI draws it in red.
    /// </summary>
    private int stackSize = 0;
    private int registryCount = 0;
    private bool refCounterEnable = false;
    private void Awake()
    {
        style1 = new GUIStyle();
        style1.normal.textColor = new Color(1, 0, 0, 1);

        style2 = new GUIStyle();
        style2.normal.textColor = new Color(0, 1, 0, 1);

        style1.fontSize = 32;
        style2.fontSize = 32;
    }

    /// <summary>
    /// Returns null before LibCore is initialized or while it has no context. Callers treat null as
    /// a reason to skip the frame.
    /// </summary>
    private ILuaState GetLuaState()
    {
        if (!LibCore.Inited)
        {
            return null;
        }
        LuaContex contex = LibCore.GetLuaContex();
        if (contex == null)
        {
            return null;
        }
        return contex.Lua;
    }

    private void Start()
    {
        // Disabling the component stops Unity from calling OnGUI and LateUpdate, so release builds
        // neither draw the overlay nor react to the hotkeys.
        enabled = Debug.isDebugBuild;
    }
    private void OnGUI()
    {
        GUILayout.BeginVertical();

        GUILayout.Space(40);
        GUILayout.Label(String.Format("{0:0.00}mb", memory), style2);
        if (EnableRegisterCount)
        {
            GUILayout.Label(string.Format("registry:{0}", registryCount), style2);
            if (stackSize > 0)
            {
                GUILayout.Label(string.Format("Stack Item:{0}", stackSize), style1);
            }
        }
        if (refCounterEnable)
        {
            GUILayout.Label("RefCouting", style1);
        }

        if (m_ShowMemory)
        {
            var heapSize = UnityEngine.Profiler.GetMonoHeapSize();
            var usedSize = UnityEngine.Profiler.GetMonoUsedSize();
            var allocSize = UnityEngine.Profiler.GetTotalAllocatedMemory();
            var reserverd = UnityEngine.Profiler.GetTotalReservedMemory();
            var totalUnused = UnityEngine.Profiler.GetTotalUnusedReservedMemory();
            GUILayout.Label(string.Format("heapSize:{0:N0}", heapSize), style2);
            GUILayout.Label(string.Format("usedSize:{0:N0}", usedSize), style2);
            GUILayout.Label(string.Format("allocSize:{0:N0}", allocSize), style2);
            GUILayout.Label(string.Format("reserverd:{0:N0}", reserverd), style2);
            GUILayout.Label(string.Format("totalUnused:{0:N0}", totalUnused), style2);
        }
        GUILayout.EndVertical();
    }

    public void PrintAndClearStack()
    {
        var lua = GetLuaState();
        if (lua == null)
        {
            return;
        }

        // Each pass serializes and logs the top value and then removes it, so values are logged
        // from top to bottom until the stack is empty.
        while (lua.GetTop() > 0)
        {
            lua.GetGlobal("SerializeTableEx");
            if (lua.Type(-1) != LuaType.Function)
            {
                Debug.LogWarning("SerializeTableEx Failed");
                lua.Pop(1);
                return;
            }
            // Copies the value under the function to the top as the single argument. On success,
            // PCall replaces the function and argument with one result that sits above the
            // original value, so the Pop(2) below removes both.
            lua.PushValue(-2);
            if (lua.PCall(1, 1, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError(lua.ToString(-1));
                lua.Pop(1);
            }

            Debug.Log(lua.ToString(-1));
            lua.Pop(2);
        }
        Debug.Log("Stack Clear");
    }

    private bool EnableRegisterCount = false;
    void LateUpdate()
    {
        ILuaState lua = GetLuaState();
        if (lua == null)
        {
            return;
        }
        stackSize = lua.GetTop();
        // LUA_GCCOUNT reports kilobytes, so dividing by 1024 gives megabytes: 3584 KB becomes 3.5,
        // drawn as 3.50mb.
        memory = lua.GC(LuaAPI.LuaGCOptions.LUA_GCCOUNT, 0) / 1024.0f;

        if (EnableRegisterCount)
        {
            lua.GetGlobal("CountRegistry");
            // If CountRegistry is not a function, the pushed value is popped to keep the stack
            // balanced. The early return also skips the hotkey checks below for this frame.
            if (lua.Type(-1) != LuaType.Function)
            {
                lua.Pop(1);
                return;
            }
            if (lua.PCall(0, 1, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError(lua.ToString(-1));
                lua.Pop(1);
            }
            else
            {
                // On success, the single requested result is the count. It is popped so the stack
                // depth sampled next frame is unaffected.
                registryCount = lua.ToInteger(-1);
                lua.Pop(1);
            }
        }

        if (Input.GetKeyDown(KeyCode.F4))
        {
            PrintAndClearStack();
        }
        if (Input.GetKeyDown(KeyCode.F5))
        {
            lua.GC(LuaAPI.LuaGCOptions.LUA_GCCOLLECT, 0);
        }

        if (Input.GetKeyDown(KeyCode.F6))
        {
            EnableRegisterCount = !EnableRegisterCount;
        }

        if (Input.GetKeyDown(KeyCode.F7))
        {
            m_ShowMemory = !m_ShowMemory;
        }
    }

}
