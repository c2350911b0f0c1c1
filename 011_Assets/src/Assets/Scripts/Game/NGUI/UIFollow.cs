/*
 * Exposes a UIFollow component to Lua through a CALTENOWidget subclass. ManualRegister binds three
 * Lua names to static callbacks. Each callback takes the widget from Lua stack slot 1 and forwards
 * to UIFollow through FollowComponent, which fetches or adds that component on demand. Follows
 * started without forceSync also register the widget with the nearest CALTENONodeSorter among its
 * parents, creating one on the parent if none exists, and FollowStop unregisters it.
 */
using System;
using UnityEngine;

public class CALTENOFollow : Engine.CALTENO.CALTENOWidget
{
    /// <summary>
    /// Cached UIFollow; it can be null until FollowComponent is read, and TargetTrans and Position
    /// read it directly.
    /// </summary>
    private UIFollow m_FollowComponent = null;

    /// <summary>
    /// The getter first looks up an existing UIFollow and only adds one when none is found, so
    /// reading it can change the object.
    /// </summary>
    private UIFollow FollowComponent
    {
        get
        {
            if (m_FollowComponent == null)
            {
                m_FollowComponent = GetComponent<UIFollow>();
            }

            if (m_FollowComponent == null)
            {
                m_FollowComponent = gameObject.AddComponent<UIFollow>();
            }

            return m_FollowComponent;
        }
        set
        {
            m_FollowComponent = value;
        }
    }

    /// <summary>
    /// Reads the cached field and returns null rather than adding a UIFollow when none is cached.
    /// </summary>
    public UnityEngine.Transform TargetTrans
    {
        get
        {
            if (m_FollowComponent == null)
            {
                return null;
            }
            return m_FollowComponent.TargetTrans;
        }
    }

    public Vector3 Position
    {
        get
        {
            if (m_FollowComponent == null)
            {
                return Vector3.zero;
            }
            return m_FollowComponent.Position;
        }
    }

    /// <summary>
    /// The getter returns false whatever Lua passes to SetAutoHide; that value goes only to
    /// UIFollow.
    /// </summary>
    public bool AutoHide
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Set by Lua_FollowStart when a target is given and only stored here.
    /// </summary>
    private LuaObject m_Target = null;

    public LuaObject Target
    {
        set
        {
            m_Target = value;
        }
        get
        {
            return m_Target;
        }
    }

    /// <summary>
    /// Awake is called when the script instance is being loaded.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();
        if (m_FollowComponent == null)
        {
            m_FollowComponent = StaticWidget as UIFollow;
        }
        // The field ends up holding whatever GetComponent returns, which may be null; in that case
        // FollowComponent adds a UIFollow on first use.
        m_FollowComponent = GetComponent<UIFollow>();
    }

    //手动注册
    protected override void ManualRegister()
    {
        base.ManualRegister();
        // Lua calls pass the widget itself as the first argument, which each callback reads from
        // slot 1.
        AddFunction("FollowStart", Lua_FollowStart);
        AddFunction("FollowStop", Lua_FollowStop);
        AddFunction("SetAutoHide", Lua_SetAutoHide);
    }

    [UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
    private static int Lua_FollowStart(IntPtr l)
    {
        CALTENOFollow folllowCmp = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOFollow;
        if (folllowCmp == null)
        {
            return 0;
        }
        // The stack layout is slot 2 the target, slots 3 to 5 the x, y and z offsets, and slot 6
        // forceSync; pos starts at 1 and is pre-incremented before each read.
        int pos = 1;
        LuaObject targetLuaObj = LuaObject.GetLuaObject(LuaObject._Lua, ++pos);
        UnityEngine.Transform targetTrans = null;
        // A missing target only logs a warning; following still starts, with a null transform.
        if (targetLuaObj != null)
        {
            folllowCmp.Target = targetLuaObj;
            targetTrans = targetLuaObj.CachedTrans;
        }
        else
        {
            UnityEngine.Debug.LogWarning("CALTENOFollow::Lua_FollowStart target is null");
        }

        // L_CheckNumber raises a Lua error when an offset is not a number, while ToBoolean reads a
        // missing or nil forceSync as false.
        float offsetX = (float)LuaObject._Lua.L_CheckNumber(++pos);
        float offsetY = (float)LuaObject._Lua.L_CheckNumber(++pos);
        float offsetZ = (float)LuaObject._Lua.L_CheckNumber(++pos);
        bool forceSync = LuaObject._Lua.ToBoolean(++pos);

        if (folllowCmp.FollowComponent == null)
        {
            return 0;
        }

        folllowCmp.FollowComponent.FollowStart(targetTrans, new Vector3(offsetX, offsetY, offsetZ), forceSync);

        if (!forceSync)
        {
            Transform selfTrans = folllowCmp.CachedTrans;
            CALTENONodeSorter parentSoter = null;
            // The search includes inactive objects and starts at the widget's own object, so the
            // first entry is the nearest sorter.
            CALTENONodeSorter[] parentsSoters = selfTrans.GetComponentsInParent<CALTENONodeSorter>(true);
            if (parentsSoters != null && parentsSoters.Length > 0)
            {
                parentSoter = parentsSoters[0];
            }

            // When no sorter exists, one is added to the direct parent; a widget with no parent is
            // not registered.
            if (parentSoter == null && selfTrans.parent != null)
            {
                parentSoter = selfTrans.parent.gameObject.AddComponent<CALTENONodeSorter>();
            }

            if (parentSoter != null)
            {
                parentSoter.AddNode(folllowCmp);
            }
        }
        // No values are pushed back to Lua.
        return 0;
    }

    /// <summary>
    /// Goes through FollowComponent, so calling it adds a UIFollow if none exists.
    /// </summary>
    public void FollowUpdate()
    {
        if (FollowComponent == null)
        {
            return;
        }
        FollowComponent.FollowUpdate();
    }

    [UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
    private static int Lua_FollowStop(IntPtr l)
    {
        CALTENOFollow folllowCmp = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOFollow;
        if (folllowCmp == null)
        {
            return 0;
        }

        if (folllowCmp.FollowComponent == null)
        {
            return 0;
        }
        folllowCmp.FollowComponent.FollowStop();

        // This lookup skips inactive objects, unlike the search in Lua_FollowStart, so a widget
        // registered with an inactive sorter is not removed.
        CALTENONodeSorter parentSoter = folllowCmp.transform.GetComponentInParent<CALTENONodeSorter>();
        if (parentSoter != null)
        {
            parentSoter.RemoveNode(folllowCmp);
        }
        return 0;
    }

    [UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
    private static int Lua_SetAutoHide(IntPtr l)
    {
        CALTENOFollow folllowCmp = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOFollow;
        if (folllowCmp == null)
        {
            return 0;
        }
        if (folllowCmp.FollowComponent == null)
        {
            return 0;
        }

        // Slot 2 is read as a boolean, so a missing argument turns auto-hide off.
        folllowCmp.FollowComponent.SetAutoHide(LuaObject._Lua.ToBoolean(2));
        return 0;
    }
}
