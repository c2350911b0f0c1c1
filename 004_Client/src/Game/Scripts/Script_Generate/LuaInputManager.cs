/*
 * Connects the game's InputManager to Lua scripts: Lua passes in callback functions, the manager
 * keeps each as an integer handle, and C# input events are forwarded to those functions. Lua first
 * calls InitSelf, which subscribes this object's handlers to InputManager events and then starts
 * InputManager. After that, each event handler runs its Lua callback, passing this object as the
 * first argument, but only if a handle has been bound for it. FinalSelf reverses InitSelf in the
 * same order: it unsubscribes, releases the handles, shuts down InputManager and closes the
 * joystick panel. The other Lua functions pass settings straight through to InputManager, such as
 * enable flags, areas, layers and the hit plane.
 */
using System;
using UnityEngine;
using UniLua;
using Game.GameInput;
using Engine.CALTENO;
/// <summary>
/// A singleton that Lua sees as one object; most exported functions expect that object at stack
/// slot 1, so scripts call them with method syntax.
/// </summary>
public class LuaInputManager : LuaSingleton<LuaInputManager>
{
    /// <summary>
    /// Created lazily by BeginJoyStick and reused after that; FinalSelf and EndJoyStick close it
    /// but keep the reference, so a later BeginJoyStick calls Init again on the same panel.
    /// </summary>
    private UIJoyStickPanel m_JoystickPanel = null;
    /// <summary>
    /// Each pfn field holds a handle to a Lua function, set by Bind from a Set*Callback call; 0
    /// means nothing is bound, and every handler skips its Lua call unless the value is above 0.
    /// </summary>
    int pfnClick = 0;
    int pfnEntityClick = 0;
    int pfnUIClick = 0;
    int pfnOnJoystickMove = 0;
    int pfnOnJoystickMoveEnd = 0;
    int pfnOnJoystickMoveDown = 0;
    int pfnOnJoysticMoveUp = 0;
    int pfnOnUiTap = 0;
    int pfnOnUiSwip = 0;
    int pfnOnSwipe = 0;
    int pfnOnSwipeEnd = 0;
    int pfnOnTouchIn = 0;
    int pfnOnTouchOut = 0;
    int pfnOnDragMove = 0;
    int pfnOnDragStart = 0;
    int pfnOnDragEnd = 0;
	public LuaInputManager()
    {
    }

    /// <summary>
    /// Maps the Lua-visible names to the static entry points; a script calls the name on the left,
    /// so InitSelf runs Lua_Init and FinalSelf runs Lua_Final.
    /// </summary>
    protected override void ManualRegister()
    {
        base.ManualRegister();
		AddFunction("InitSelf", Lua_Init);
        AddFunction("FinalSelf", Lua_Final);


        AddFunction("BeginJoyStick", Lua_BeginJoyStick);
        AddFunction("EndJoyStick", Lua_EndJoyStick);


        AddFunction("SetHitPlanePosition", Lua_SetHitPlanePosition);

        AddFunction("SetJoystickArea", Lua_SetJoystickArea);
        AddFunction("GetJoystickArea", Lua_GetJoystickArea);

        AddFunction("SetClickCallback", Lua_SetClickCallback);
        AddFunction("SetEntityClickCallback", Lua_SetEntityClickCallback);
        AddFunction("SetUIClickCallback", Lua_SetUIClickCallback);
        AddFunction("SetJoystickCallback", Lua_SetJoystickCallback);
        AddFunction("SetSwipCallback", Lua_SetSwipCallback);
        AddFunction("SetTouchCallback", Lua_SetTouchCallback);
        AddFunction("SetDragCallback", Lua_SetDragCallback);
        AddFunction("SetUiTapCallback", Lua_SetUiTapCallback);
        AddFunction("SetUiSwipCallback", Lua_SetUiSwipCallback);


        AddFunction("SetClickEnable", Lua_SetClickEnable);
        AddFunction("SetJoystickEnable", Lua_SetJoystickEnable);
        AddFunction("SetTouchEnable", Lua_SetTouchEnable);
        AddFunction("IsClickEnable", Lua_IsClickEnable);
        AddFunction("IsJoystickEnable", Lua_IsJoystickEnable);
        AddFunction("IsTouchEnable", Lua_IsTouchEnable);
        AddFunction("SetUiRect", Lua_SetUiRect);

        AddFunction("SetSwipeEndCallback", Lua_SetSwipeEndCallback);

		AddFunction("SetEnableNGuiMode", Lua_SetEnableNGuiMode);
		AddFunction("GetNGuiMode", Lua_GetNGuiMode);
		AddFunction("SetAutoSelect", Lua_SetAutoSelect);
        AddFunction("GetAutoSelect", Lua_GetAutoSelect);
        AddFunction("SetTouchArea", Lua_SetTouchArea);
        AddFunction("SetPickableLayers", Lua_SetPickableLayers);
        AddFunction("SetEnable2Fingers", Lua_SetEnable2Fingers);
    }

    /// <summary>
    /// Releases every callback handle when the object is unregistered, so Lua functions are
    /// released here even if FinalSelf was never called.
    /// </summary>
    protected override void ManualUnRegister()
    {
        base.ManualUnRegister();

        UnBind(ref pfnClick);
        UnBind(ref pfnEntityClick);
        UnBind(ref pfnUIClick);

        UnBind(ref pfnOnJoystickMove);
        UnBind(ref pfnOnJoystickMoveEnd);
        UnBind(ref pfnOnJoystickMoveDown);
        UnBind(ref pfnOnJoysticMoveUp);
        UnBind(ref pfnOnUiTap);
        UnBind(ref pfnOnUiSwip);

        UnBind(ref pfnOnSwipe);
        UnBind(ref pfnOnSwipeEnd);
        UnBind(ref pfnOnTouchIn);
        UnBind(ref pfnOnTouchOut);

        UnBind(ref pfnOnDragMove);
        UnBind(ref pfnOnDragStart);
        UnBind(ref pfnOnDragEnd);
    }
    #region Event
    /// <summary>
    /// Every Lua handler follows the same pattern: fetch the function stored under the handle from
    /// stack index -10000, push this object as self, push the event data, then make a protected
    /// call with no results.
    /// </summary>
    void OnPointClickCallback(Vector3 pos)
    {
        if (pfnClick > 0)
        {
            ILuaState lua = LibCore.GetLuaContex().Lua;
            // The function must be on the stack before its arguments, so RawGetI always comes
            // before PushThis.
            lua.RawGetI(-10000, pfnClick);
            PushThis();
            lua.PushNumber(pos.x);
            lua.PushNumber(pos.y);
            lua.PushNumber(pos.z);
            // The argument count includes self, so 4 here means self plus x, y and z. On failure
            // PCall leaves the error message on top; it is logged and popped so the Lua stack
            // stays balanced.
            if (lua.PCall(4, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError((object)lua.ToString(-1));
                lua.Pop(1);
            }
        }
    }
    void OnEntityClickCallback(Transform trans)
    {
        if (pfnEntityClick > 0)
        {
            ILuaState lua = LibCore.GetLuaContex().Lua;
            lua.RawGetI(-10000, pfnEntityClick);

            // Maps the clicked avatar transform back to its Entity; if no entity owns the
            // transform, Lua receives nil as its second argument instead of the call being
            // skipped.
            Entity ent = EntityManager.Instance.GetEntityByAvatarTransform(trans);
            PushThis();
            if (ent != null)
                ent.PushThis();
            else
                lua.PushNil();

            if (lua.PCall(2, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError((object)lua.ToString(-1));
                lua.Pop(1);
            }
        }
    }

    void OnUIClickCallback(Transform trans, Vector3 screenPos)
    {
        if (pfnUIClick > 0)
        {
            ILuaState lua = LibCore.GetLuaContex().Lua;
            lua.RawGetI(-10000, pfnUIClick);
            PushThis();

            // Lua receives (self, widget or nil, x, y, z), where the widget is the CALTENOWidget
            // on the clicked transform.
            CALTENOWidget widget = trans.GetComponent<CALTENOWidget>();
            if (widget != null)
                widget.PushThis();
            else
                lua.PushNil();

            lua.PushNumber(screenPos.x);
            lua.PushNumber(screenPos.y);
            lua.PushNumber(screenPos.z);

            if (lua.PCall(5, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError((object)lua.ToString(-1));
                lua.Pop(1);
            }
        }
    }

    /// <summary>
    /// The GameObject argument is not passed on; Lua receives only (self, zoom, y).
    /// </summary>
    void OnSwipCallback(GameObject gameObj,float zoom, float y)
    {
        if (pfnOnSwipe > 0)
        {
            ILuaState lua = LibCore.GetLuaContex().Lua;
            lua.RawGetI(-10000, pfnOnSwipe);
            PushThis();
            lua.PushNumber(zoom);
            lua.PushNumber(y);
            if (lua.PCall(3, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError((object)lua.ToString(-1));
                lua.Pop(1);
            }
        }
    }

    void OnSwipeEndCallback(GameObject gameObj, float zoom, float y)
    {
        if (pfnOnSwipeEnd > 0)
        {
            ILuaState lua = LibCore.GetLuaContex().Lua;
            lua.RawGetI(-10000, pfnOnSwipeEnd);
            PushThis();
            lua.PushNumber(zoom);
            lua.PushNumber(y);
            if (lua.PCall(3, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError((object)lua.ToString(-1));
                lua.Pop(1);
            }
        }
    }

    /// <summary>
    /// Touch in and out pass only (self, zoom) to Lua; the touched object is dropped.
    /// </summary>
    protected void OnTouchIn(GameObject obj, float zoom)
    {
        if (pfnOnTouchIn > 0)
        {
            ILuaState lua = LibCore.GetLuaContex().Lua;
            lua.RawGetI(-10000, pfnOnTouchIn);
            PushThis();
            lua.PushNumber(zoom);
            if (lua.PCall(2, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError((object)lua.ToString(-1));
                lua.Pop(1);
            }
        }
    }

    protected void OnTouchOut(GameObject obj, float zoom)
    {
        if (pfnOnTouchOut > 0)
        {
            ILuaState lua = LibCore.GetLuaContex().Lua;
            lua.RawGetI(-10000, pfnOnTouchOut);
            PushThis();
            lua.PushNumber(zoom);
            if (lua.PCall(2, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError((object)lua.ToString(-1));
                lua.Pop(1);
            }
        }
    }
    /// <summary>
    /// Lua receives seven arguments: self, the dragged object's name, the world position x, y, z,
    /// and the deltas dx and dy.
    /// </summary>
    void OnDragCallback(GameObject obj, Vector3 worldPos, float dx, float dy)
    {
        if (pfnOnDragMove > 0)
        {
            ILuaState lua = LibCore.GetLuaContex().Lua;
            lua.RawGetI(-10000, pfnOnDragMove);
            // The function has already been pushed by RawGetI, so when there is no object it must
            // be popped below; otherwise it would stay on the Lua stack after every drag event on
            // empty space.
            if (obj != null)
            {
                PushThis();
                lua.PushString(obj.name);
                lua.PushNumber(worldPos.x);
                lua.PushNumber(worldPos.y);
                lua.PushNumber(worldPos.z);
                lua.PushNumber(dx);
                lua.PushNumber(dy);
                if (lua.PCall(7, 0, 0) != ThreadStatus.LUA_OK)
                {
                    Debug.LogError((object)lua.ToString(-1));
                    lua.Pop(1);
                }
            }
            else
            {
                lua.Pop(1);
            }
        }
    }
    void OnDragStartCallback(GameObject gameObj)
    {
        if (pfnOnDragStart > 0)
        {
            ILuaState lua = LibCore.GetLuaContex().Lua;
            lua.RawGetI(-10000, pfnOnDragStart);
            PushThis();
            // Unlike drag move, drag start and end still call Lua when the object is null, passing
            // nil in place of the name.
            if (gameObj != null)
            {
                lua.PushString(gameObj.name);
            }
            else
            {
                lua.PushNil();
            }
            if (lua.PCall(2, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError((object)lua.ToString(-1));
                lua.Pop(1);
            }
        }
    }

    void OnDragEndCallback(GameObject gameObj)
    {
        if (pfnOnDragEnd > 0)
        {
            ILuaState lua = LibCore.GetLuaContex().Lua;
            lua.RawGetI(-10000, pfnOnDragEnd);
            PushThis();
            if (gameObj != null)
            {
                lua.PushString(gameObj.name);
            }
            else
            {
                lua.PushNil();
            }
            if (lua.PCall(2, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError((object)lua.ToString(-1));
                lua.Pop(1);
            }
        }
    }

    protected void OnJoystickMove(Vector3 pos)
    {
        if (pfnOnJoystickMove > 0)
        {
            ILuaState lua = LibCore.GetLuaContex().Lua;
            lua.RawGetI(-10000, pfnOnJoystickMove);
            PushThis();
            lua.PushNumber(pos.x);
            lua.PushNumber(pos.y);
            lua.PushNumber(pos.z);
            if (lua.PCall(4, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError((object)lua.ToString(-1));
                lua.Pop(1);
            }
        }
    }
    void OnJoystickMoveEnd(Vector3 pos)
    {
        if (pfnOnJoystickMoveEnd > 0)
        {
            ILuaState lua = LibCore.GetLuaContex().Lua;
            lua.RawGetI(-10000, pfnOnJoystickMoveEnd);
            PushThis();
            lua.PushNumber(pos.x);
            lua.PushNumber(pos.y);
            lua.PushNumber(pos.z);
            if (lua.PCall(4, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError((object)lua.ToString(-1));
                lua.Pop(1);
            }
        }
    }
    /// <summary>
    /// Needs no Lua handle: it only forwards the zone and touch rectangles to the joystick panel,
    /// and does nothing until BeginJoyStick has created one.
    /// </summary>
    void OnJoystickGUI(Rect zone, Rect touch)
    {
        if (m_JoystickPanel != null)
        {
            m_JoystickPanel.OnJoystickGUI(zone, touch);
        }
    }
    /// <summary>
    /// Joystick up and down carry no data, so Lua receives only self.
    /// </summary>
    void OnJoystickMoveUp()
    {
        if (pfnOnJoysticMoveUp > 0)
        {
            ILuaState lua = LibCore.GetLuaContex().Lua;
            lua.RawGetI(-10000, pfnOnJoysticMoveUp);
            PushThis();
            if (lua.PCall(1, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError((object)lua.ToString(-1));
                lua.Pop(1);
            }
        }
    }
    void OnJoystickMoveDown()
    {
        if (pfnOnJoystickMoveDown > 0)
        {
            ILuaState lua = LibCore.GetLuaContex().Lua;
            lua.RawGetI(-10000, pfnOnJoystickMoveDown);
            PushThis();
            if (lua.PCall(1, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError((object)lua.ToString(-1));
                lua.Pop(1);
            }
        }
    }
    /// <summary>
    /// The tapped GameObject is ignored; Lua receives only self.
    /// </summary>
    void OnUiTapCallback(GameObject gameObj)
    {
        if (pfnOnUiTap > 0)
        {
            ILuaState lua = LibCore.GetLuaContex().Lua;
            lua.RawGetI(-10000, pfnOnUiTap);
            PushThis();
            if (lua.PCall(1, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError((object)lua.ToString(-1));
                lua.Pop(1);
            }
        }
    }

    void OnUiSwipCallback(GameObject gameObj,float zoom)
    {
        if (pfnOnUiSwip > 0)
        {
            ILuaState lua = LibCore.GetLuaContex().Lua;
            lua.RawGetI(-10000, pfnOnUiSwip);
            PushThis();
            lua.PushNumber(zoom);
            if (lua.PCall(2, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError((object)lua.ToString(-1));
                lua.Pop(1);
            }
        }
    }
    #endregion
    #region Lua
    /// <summary>
    /// Expects (self, action, ragdoll, tap); each flag uses Lua truthiness, so nil or a missing
    /// argument becomes false. The three flags are passed unchanged to InputManager.Init.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
	static int Lua_Init(IntPtr l)
    {
        LuaInputManager lm = LuaBase.GetLuaObject(_Lua, 1) as LuaInputManager;
        if (lm == null)
            return 0;
        
        bool action = _Lua.ToBoolean(2);
        bool ragdoll = _Lua.ToBoolean(3);
        bool tap = _Lua.ToBoolean(4);

        // The three click hooks are assigned with =, so they replace whatever handler InputManager
        // held, while the events below are added with +=, so they stack with other subscribers.
        InputManager.instance.OnPointClickCallback = lm.OnPointClickCallback;
        InputManager.instance.OnClickedCallback = lm.OnEntityClickCallback;
        InputManager.instance.OnUIClickCallback = lm.OnUIClickCallback;

        


        // These += subscriptions are undone by -= in Lua_Final; each call to InitSelf adds one
        // more subscription per event, so InitSelf and FinalSelf need to be called in pairs.
        InputManager.instance.OnJoystickMove += lm.OnJoystickMove;
        InputManager.instance.OnJoystickMoveEnd += lm.OnJoystickMoveEnd;
        InputManager.instance.OnJoystickMoveDown += lm.OnJoystickMoveDown;
        InputManager.instance.OnJoysticMoveUp += lm.OnJoystickMoveUp;
        InputManager.instance.OnJoystickGUIEvent += lm.OnJoystickGUI;

        InputManager.instance.OnSwipe += lm.OnSwipCallback;
        InputManager.instance.OnSwipeEnd += lm.OnSwipeEndCallback;


        InputManager.instance.OnDrag += lm.OnDragCallback;
        InputManager.instance.OnTouchIn += lm.OnTouchIn;
        InputManager.instance.OnTouchOut += lm.OnTouchOut;
        InputManager.instance.OnDragStart += lm.OnDragStartCallback;
        InputManager.instance.OnDragEnd += lm.OnDragEndCallback;
        InputManager.instance.OnUiTap += lm.OnUiTapCallback;
        InputManager.instance.OnUiSwip += lm.OnUiSwipCallback;

        // InputManager.Init runs only after all handlers are attached, so events raised during or
        // right after start-up reach Lua.
        InputManager.instance.Init(action,ragdoll,tap);
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_Final(IntPtr l)
    {
        LuaInputManager lm = LuaBase.GetLuaObject(_Lua, 1) as LuaInputManager;
        if (lm == null)
            return 0;

		// The click hooks are cleared by setting them to null instead of removing this object's
		// handler, so whatever InputManager holds in them is dropped, including handlers this
		// object did not set.
		InputManager.instance.OnPointClickCallback = null;
        InputManager.instance.OnClickedCallback = null;
        InputManager.instance.OnUIClickCallback = null;


        InputManager.instance.OnJoystickMove -= lm.OnJoystickMove;
        InputManager.instance.OnJoystickMoveEnd -= lm.OnJoystickMoveEnd;
        InputManager.instance.OnJoystickMoveDown -= lm.OnJoystickMoveDown;
        InputManager.instance.OnJoysticMoveUp -= lm.OnJoystickMoveUp;
        InputManager.instance.OnJoystickGUIEvent -= lm.OnJoystickGUI;

        InputManager.instance.OnSwipe -= lm.OnSwipCallback;
        InputManager.instance.OnSwipeEnd -= lm.OnSwipeEndCallback;
        InputManager.instance.OnDrag -= lm.OnDragCallback;
        InputManager.instance.OnTouchIn -= lm.OnTouchIn;
        InputManager.instance.OnTouchOut -= lm.OnTouchOut;
        InputManager.instance.OnDragStart -= lm.OnDragStartCallback;
        InputManager.instance.OnDragEnd -= lm.OnDragEndCallback;
        InputManager.instance.OnUiTap -= lm.OnUiTapCallback;
        InputManager.instance.OnUiSwip -= lm.OnUiSwipCallback;

        UnBind(ref lm.pfnClick);
        UnBind(ref lm.pfnEntityClick);
        UnBind(ref lm.pfnUIClick);

        UnBind(ref lm.pfnOnJoystickMove);
        UnBind(ref lm.pfnOnJoystickMoveDown);
        UnBind(ref lm.pfnOnJoystickMoveEnd);
        UnBind(ref lm.pfnOnJoysticMoveUp);

        UnBind(ref lm.pfnOnUiTap);
        UnBind(ref lm.pfnOnUiSwip);

        UnBind(ref lm.pfnOnSwipe);
        UnBind(ref lm.pfnOnSwipeEnd);
        UnBind(ref lm.pfnOnTouchIn);
        UnBind(ref lm.pfnOnTouchOut);

        UnBind(ref lm.pfnOnDragMove);
        UnBind(ref lm.pfnOnDragStart);
        UnBind(ref lm.pfnOnDragEnd);

        // InputManager.Final runs only after every handler is detached and every handle is
        // released, so no event raised during shutdown reaches a released Lua function.
        InputManager.instance.Final();


        // The panel is closed but its reference is kept; see m_JoystickPanel.
        if (lm.m_JoystickPanel != null)
        {
            lm.m_JoystickPanel.Close();
        }

        return 0;
    }

	/// <summary>
	/// Expects (self, enabled) and passes the flag straight to InputManager.EnabledNGuiMode.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
	static int Lua_SetEnableNGuiMode(IntPtr l)
	{
		LuaInputManager lm = LuaBase.GetLuaObject(_Lua, 1) as LuaInputManager;
		if (lm == null)
			return 0;
		bool b = _Lua.ToBoolean (2);
		Game.GameInput.InputManager.instance.EnabledNGuiMode (b);
		return 0;
	}
	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
	static int Lua_GetNGuiMode(IntPtr l)
	{
		LuaInputManager lm = LuaBase.GetLuaObject(_Lua, 1) as LuaInputManager;
		if (lm == null)
			return 0;
        _Lua.PushBoolean(Game.GameInput.InputManager.instance.GetNGuiMode());
		return 1;
	}

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_BeginJoyStick(IntPtr l)
    {
        LuaInputManager lm = LuaBase.GetLuaObject(_Lua, 1) as LuaInputManager;
        if (lm == null)
            return 0;
        // Creates the panel only on first use. If UIJoyStickPanel.Create returns null, the call
        // returns without reading the widget arguments.
        if (lm.m_JoystickPanel == null)
        {
            lm.m_JoystickPanel = UIJoyStickPanel.Create();
        }
        if (lm.m_JoystickPanel == null)
        {
            return 0;
        }
        // Slot 2 is the target widget and slot 3 is the joystick widget; their transforms are
        // passed to the panel in that order.
        CALTENOWidget target = LuaObject.GetLuaObject(_Lua, 2) as CALTENOWidget;
        CALTENOWidget joystick = LuaObject.GetLuaObject(_Lua, 3) as CALTENOWidget;

        lm.m_JoystickPanel.Init(target.gameObject.transform, joystick.gameObject.transform);
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_EndJoyStick(IntPtr l)
    {
        LuaInputManager lm = LuaBase.GetLuaObject(_Lua, 1) as LuaInputManager;
        if (lm == null)
            return 0;
        if (lm.m_JoystickPanel == null)
        {
            return 0;
        }
        lm.m_JoystickPanel.Close();
        return 0;
    }

    /// <summary>
    /// Ignores slot 1 and reads x, y, z from slots 2 to 4. The hit plane gets an upward normal
    /// through that point, so it is a horizontal plane at height y; for example (0, 1.5, 0) gives
    /// the plane y = 1.5.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetHitPlanePosition(IntPtr l)
    {
        Vector3 pos = Vector3.zero;
        pos.x = (float)_Lua.ToNumber(2);
        pos.y = (float)_Lua.ToNumber(3);
        pos.z = (float)_Lua.ToNumber(4);

        InputManager.instance.HitPlane.SetNormalAndPosition(Vector3.up, pos);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetJoystickArea(IntPtr l)
    {
        Vector2 size = Vector2.zero;
        size.x = (float)_Lua.ToNumber(2);
        size.y = (float)_Lua.ToNumber(3);

        InputManager.instance.SetJoystickArea(size);
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetJoystickArea(IntPtr l)
    {
        // Returns two values to Lua, width then height, so a script can write local w, h =
        // mgr:GetJoystickArea().
        Vector2 size = InputManager.instance.GetJoystickArea();

        _Lua.PushNumber(size.x);
        _Lua.PushNumber(size.y);
        return 2;
    }


    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetClickCallback(IntPtr l)
    {
        LuaInputManager lm = LuaBase.GetLuaObject(_Lua, 1) as LuaInputManager;
        if (lm == null)
            return 0;
        // Binds the Lua function at slot 2 to the handle; slot 1 is self.
        Bind(ref lm.pfnClick, 2);
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetEntityClickCallback(IntPtr l)
    {
        LuaInputManager lm = LuaBase.GetLuaObject(_Lua, 1) as LuaInputManager;
        if (lm == null)
            return 0;
        Bind(ref lm.pfnEntityClick, 2);
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetUIClickCallback(IntPtr l)
    {
        LuaInputManager lm = LuaBase.GetLuaObject(_Lua, 1) as LuaInputManager;
        if (lm == null)
            return 0;
        Bind(ref lm.pfnUIClick, 2);
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetJoystickCallback(IntPtr l)
    {
        LuaInputManager lm = LuaBase.GetLuaObject(_Lua, 1) as LuaInputManager;
        if (lm == null)
            return 0;
        // The counter starts at 1 and is pre-incremented, so the four functions are read from
        // slots 2 to 5 in this order: move, move end, move down, move up.
        int index = 1;
        Bind(ref lm.pfnOnJoystickMove, ++index);
        Bind(ref lm.pfnOnJoystickMoveEnd, ++index);
        Bind(ref lm.pfnOnJoystickMoveDown, ++index);
        Bind(ref lm.pfnOnJoysticMoveUp, ++index);
        return 0;
    } 
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetSwipCallback(IntPtr l)
    {
        LuaInputManager lm = LuaBase.GetLuaObject(_Lua, 1) as LuaInputManager;
        if (lm == null)
            return 0;
        Bind(ref lm.pfnOnSwipe, 2);
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetSwipeEndCallback(IntPtr l)
    {
        LuaInputManager lm = LuaBase.GetLuaObject(_Lua, 1) as LuaInputManager;
        if (lm == null)
            return 0;
        Bind(ref lm.pfnOnSwipeEnd, 2);
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetTouchCallback(IntPtr l)
    {
        LuaInputManager lm = LuaBase.GetLuaObject(_Lua, 1) as LuaInputManager;
        if (lm == null)
            return 0;
        // Slot 2 is touch in and slot 3 is touch out.
        int index = 1;
        Bind(ref lm.pfnOnTouchIn, ++index);
        Bind(ref lm.pfnOnTouchOut, ++index);
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetDragCallback(IntPtr l)
    {
        LuaInputManager lm = LuaBase.GetLuaObject(_Lua, 1) as LuaInputManager;
        if (lm == null)
            return 0;

        // Slot 2 is drag move, slot 3 is drag start and slot 4 is drag end.
        int index = 1;
        Bind(ref lm.pfnOnDragMove, ++index);
        Bind(ref lm.pfnOnDragStart, ++index);
        Bind(ref lm.pfnOnDragEnd, ++index);
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetUiRect(IntPtr nPtr)
    {
        // Does not check self. If slot 2 is nil, or is not a LuaObject, the UI rect is cleared
        // with null; otherwise the object's GameObject is used.
        if (_Lua.IsNil(2))
        {
            InputManager.instance.SetUiRect(null);
        }
        else
        {
            LuaObject com = LuaObject.GetLuaObject(_Lua, 2);
            if(com != null)
            {
                InputManager.instance.SetUiRect(com.gameObject);
            }
            else
            {
                InputManager.instance.SetUiRect(null);
            }
        }
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetUiTapCallback(IntPtr nPtr)
    {
        LuaInputManager lm = LuaBase.GetLuaObject(_Lua, 1) as LuaInputManager;
        if (lm == null)
            return 0;
        Bind(ref lm.pfnOnUiTap, 2);
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetUiSwipCallback(IntPtr nPtr)
    {
        LuaInputManager lm = LuaBase.GetLuaObject(_Lua, 1) as LuaInputManager;
        if (lm == null)
            return 0;
        Bind(ref lm.pfnOnUiSwip, 2);
        return 0;
    }

    /// <summary>
    /// These enable setters and getters do not check self but still read the value from slot 2, so
    /// scripts must call them with method syntax or the flag is read from the wrong slot.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetClickEnable(IntPtr l)
    {
        bool b = _Lua.ToBoolean(2);
        InputManager.instance.SetClickEnable(b);
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetJoystickEnable(IntPtr l)
    {
        bool b = _Lua.ToBoolean(2);
        InputManager.instance.SetJoystickEnable(b);
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetTouchEnable(IntPtr l)
    {
        bool b = _Lua.ToBoolean(2);
        InputManager.instance.SetTouchEnable(b);
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_IsClickEnable(IntPtr l)
    {
        bool b = InputManager.instance.ClickEnable;
        _Lua.PushBoolean(b);
        return 1;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_IsJoystickEnable(IntPtr l)
    {
        bool b = InputManager.instance.JoystickEnable;
        _Lua.PushBoolean(b);
        return 1;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_IsTouchEnable(IntPtr l)
    {
        bool b = InputManager.instance.TouchEnable;
        _Lua.PushBoolean(b);
        return 1;
    }
	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
	static int Lua_SetAutoSelect(IntPtr l)
	{
		LuaInputManager lm = LuaBase.GetLuaObject(_Lua, 1) as LuaInputManager;
		if (lm == null)
			return 0;
		// Expects (self, enabled) and passes the flag to InputManager.SetAuotSelect.
		bool b = _Lua.ToBoolean (2);
		InputManager.instance.SetAuotSelect (b);
		return 0;
	}

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetPickableLayers(IntPtr l)
    {
        LuaInputManager lm = LuaBase.GetLuaObject(_Lua, 1) as LuaInputManager;
        if (lm == null)
            return 0;

        // Accepts either a mask or a '|'-separated list of names. Unknown names add no bit, so
        // "UI|Npc" gives 32 + 65536 = 65568, and "Foo" gives 0, which is still passed on.
        int layers = 0;
        if (LuaType.LUA_TSTRING == _Lua.Type(2))
        {
            string paramsStr = _Lua.L_CheckString(2);
            string[] layerString = paramsStr.Split('|');
            if (layerString.Length <= 0)
                return 0;

            for (int i = 0; i < layerString.Length; i++)
            {
                string str = layerString[i];
                if (str == "UI")
                {
                    // Each name sets one fixed bit: UI sets bit 5 (32), Entity sets bit 10 (1024)
                    // and Npc sets bit 16 (65536); names must match exactly, including case.
                    layers |= 1 << 5;
                }
                else if (str == "Entity")
                {
                    layers |= 1 << 10;
                }
                else if (str == "Npc")
                {
                    layers |= 1 << 16;
                }
            } 
        }
        else
        {
            // Any non-string value must be an integer mask; it is passed unchanged, and
            // L_CheckInteger raises a Lua error if it is not a number.
            layers = _Lua.L_CheckInteger(2);
        }

        InputManager.instance.SetPickableLayers(layers);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetAutoSelect(IntPtr l)
    {
        LuaInputManager lm = LuaBase.GetLuaObject(_Lua, 1) as LuaInputManager;
        if (lm == null)
            return 0;
        _Lua.PushBoolean( InputManager.instance.GetAutoSelect());
        return 1;
    }

	/// <summary>
	/// Slot 2 selects the area, slots 3 and 4 give the size, and slots 5 and 6 give the offset.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
	static int Lua_SetTouchArea(IntPtr l)
    {
		int t = _Lua.ToInteger (2);
        float width = (float)_Lua.ToNumber(3);
        float height = (float)_Lua.ToNumber(4);
        float offsetX = (float)_Lua.ToNumber(5);
        float offsetY = (float)_Lua.ToNumber(6);
		// Size and offset become min/max bounds: width 200, height 100, offsetX 10 and offsetY 20
		// give x 10 to 210 and y 20 to 120.
		InputManager.instance.SetTouchArea(t, offsetX, offsetX + width, offsetY, offsetY + height);
		return 0;
	}

    /// <summary>
    /// Reads the flag from slot 2 and sets it on the static EasyTouch class directly, not through
    /// InputManager, so it applies to EasyTouch as a whole and does not depend on whether InitSelf
    /// has been called.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetEnable2Fingers(IntPtr l)
    {
        bool b = _Lua.ToBoolean(2);
        EasyTouch.SetEnable2FingersGesture(b);
        return 0;
    }
	#endregion
}
