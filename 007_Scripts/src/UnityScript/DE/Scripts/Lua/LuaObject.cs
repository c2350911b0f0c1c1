using System;
using System.Collections.Generic;
using UnityEngine;
using UniLua;
using System.Runtime.InteropServices;

public class LuaObject : MonoBehaviour , ILuaBase
{
	private static int	ms_LuaObjCount;
	public static int	LuaObjCount
	{
		get
		{
			return ms_LuaObjCount;
		}
	}
	#region static func
	protected static bool TryGetLuaInfoValue(Type t, out LuaInfo info)
	{
		if (t == null)
		{
			info = null;
			return false;
		}

		if (_pfnTable == null)
		{
			info = null;
			return false;
		}

		for (int i = _pfnTable.Count - 1; i >= 0; --i)
		{
			LuaInfo temp = _pfnTable[i];

			if (temp == null)
				continue;

			if (temp.ClassType == t)
			{
				info = temp;
				return true;
			}
		}

		info = null;
		return false;
	}
    
    public static void InitAll()
    {
        _pfnTable = new List<LuaInfo>(100);

		_Lua = LibCore.GetLuaContex().Lua;
    }

    public static void FinalizeAll()
    {
        if (_pfnTable != null)
        {
            for (int i = _pfnTable.Count - 1; i >= 0; --i)
            {
                LuaInfo info = _pfnTable[i];

                if (info != null)
                {
                    _Lua.L_Unref(LuaDef.LUA_REGISTRYINDEX, info.MetaFunction);
                    _Lua.L_Unref(LuaDef.LUA_REGISTRYINDEX, info.Metatable);

                    info.RefCount--;

                    if (Debug.isDebugBuild)
                    {
                        if (info.RefCount != 0)
                        {
							Debug.LogError("**********ref count is not zero  "+info.objName);
                            Debug.LogWarning(string.Format("LuaObject::FinalizeAll info.RefCount error {0}, {1} ", info.ClassType.ToString(), info.RefCount));
                        }
                    }
                }
            }
            _pfnTable.Clear();
            _pfnTable = null;
        }

        _Lua = null;
    }

    #endregion

    #region class member variable
    protected int _pfnOnClick;
    protected int _pfnOnPress = (-1);
	protected int _pfnOnDragStart;
    protected int _pfnOnDragEnd;
    protected int _pfnOnDrag;
    protected int _luaIndex;
	private System.Runtime.InteropServices.GCHandle _pUserDataHandle;
    private Transform _trans;
    private Type _Type;
	public static ILuaState _Lua = null;
    public static List<LuaInfo> _pfnTable = null;

    #endregion

    #region properities
    public Transform CachedTrans
    {
        get
        {
            if (_trans == null)
            {
                _trans = transform;
                return _trans;
            }

            return _trans;
        }
    }

    #endregion

    #region std func
    void Awake()
	{
		OnAwake();
	}

    protected virtual void OnAwake()
    {
        _trans = transform;
        _Type = GetType();

        RefLua(0);
    }

    public static LuaObject CreateObject(GameObject obj)
    {
        LuaObject component = obj.AddComponent<LuaObject>();
        component.RefLua(0);

        return component;
    }

    protected virtual void ExtraRefLua()
    {
    }

    public static LuaObject GetLuaObject(ILuaState lua, int index = 1)
    {
		if (lua == null)
		{
			Debug.LogError("Lua Is Null");
			return null;
		}

        if (lua.Type(index) != LuaType.LUA_TTABLE)
		{
			Debug.LogError("Not a LuaObject,"+lua.Type(index));
			return null;
		}

        lua.PushValue(index);
        lua.PushString("_ref");//[2]

		lua.GetTable(-2);//[3]

		if (lua.Type(-1) == LuaType.LUA_TNIL || lua.Type(-1) == LuaType.LUA_TBOOLEAN)
        {
            Debug.LogError("you are trying to access a object which has been destroyed.");
            lua.Pop(2);
            return null;
        }

        if (lua.Type(-1) != LuaType.LUA_TLIGHTUSERDATA)
        {
            Debug.LogError(string.Format("you are trying to access a object which is not userdata,top type == {0},value={1}", lua.Type(-1), lua.ToString(-1)));
            lua.Pop(2);
            return null;
        }

		try
		{
            LuaObject obj = lua.ToUserData(-1).Target as LuaObject;
            lua.Pop(2);
			return obj;
		}
		catch ( ErrorInvokingException e)
		{
            lua.Pop(2);

			Debug.LogError(e.ToString());
            return null;
		}
    }

    #region LocalPosition
    private static int GetLocalPosition(ILuaState lua)
    {
		LuaObject self = GetLuaObject (lua);

		if (self == null)
		{
			return 0;
		}

        return 3;
    }

    #endregion

    protected virtual void OnDestroy()
    {
		if (_pUserDataHandle.IsAllocated)
			_pUserDataHandle.Free();

		try
		{
			if (_Lua != null)
			{
				UnRefFunctions();
				UnrefLua();
			}
		}
		catch (System.Exception e)
		{
			Debug.LogError(e);
		}
    }

    public virtual bool LuaObjVisible()
    {
        return true;
    }

    public void PushThis()
    {
#if !STABLE
		if (_luaIndex == 0)
        {
			throw new Exception(string.Format("LuaObject PushThis Failed obj name {0}", LuaUtil.ParentObjectNames(gameObject).ToString()));
        }
#endif
		if (_Lua != null)
        	_Lua.RawGetI(LuaDef.LUA_REGISTRYINDEX, _luaIndex);
    }

	protected void RefFunctions()
	{
		if (_Type == null)
		{
			_Type = GetType();
		}

		ILuaState lua = _Lua;

		PushThis();//[1]

		LuaInfo info = null;
        bool apprear = TryGetLuaInfoValue(_Type, out info);

		int reftable = -1;

		if (!apprear)
		{
			lua.NewTable();//[2]
			reftable = lua.L_Ref(LuaDef.LUA_REGISTRYINDEX);
			lua.RawGetI(LuaDef.LUA_REGISTRYINDEX, reftable);

			info = new LuaInfo();
			info.Metatable = reftable;
			info.ClassType = _Type;
			info.objName = gameObject.name;

			_pfnTable.Add(info);

			lua.PushString("__index");//[3]
			lua.PushClosure(MetaReader, 0);
			lua.SetTable(-3);
		}
		else
		{
			reftable = info.Metatable;
			lua.RawGetI(LuaDef.LUA_REGISTRYINDEX, reftable);//[2]
		}

		lua.SetMetaTable(-2);
		lua.Pop(1);//

		if (!apprear)
		{
			lua.NewTable();
			int refFunction = lua.L_Ref(LuaDef.LUA_REGISTRYINDEX);
			lua.RawGetI(LuaDef.LUA_REGISTRYINDEX, refFunction);
			info.MetaFunction = refFunction;

			ManualRegister();

			lua.Pop(1);
		}

		info.RefCount++;
	}

    protected void AddFunction(string funcName, LuaAPI.lua_CFunction func)
    {
        if (_Lua != null)
        {
            _Lua.PushString(funcName);
            _Lua.PushClosure(func, 0);
            _Lua.SetTable(-3);
        }
    }

    public virtual string GetText()
    {
		return null;
    }

	private LuaObject GetChild(string name)
    {
		Transform child= this.transform.Find(name);

		if (child == null)
		{
			return null;
		}

		LuaObject childObj = child.GetComponent<LuaObject>();

        if (childObj == null)
        {
			Debug.LogWarning("GetChild failed, not have LuaObject script attach on. "+name);
            return null;
        }

        return childObj;
    }
		
    #region callback
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int MetaReader(IntPtr l)
    {
		LuaObject self = GetLuaObject (_Lua);

		if (self == null)
		{
			//luaget returns only one params
			return 0;
		}

		//get meta function
		LuaInfo info = null;
        if (TryGetLuaInfoValue(self.GetType(), out info))
        {
            int metaIndex = info.MetaFunction;
            _Lua.RawGetI(LuaDef.LUA_REGISTRYINDEX, metaIndex);

            _Lua.PushValue(2);
            _Lua.GetTable(-2);

            if (_Lua.Type(-1) == LuaType.LUA_TFUNCTION)
            {
                _Lua.SetTop(-1);
                return 1;
            }
        }
			
        //get child transform
        string strName = _Lua.L_CheckString(2);

        LuaObject child = self.GetChild(strName);

		if (child != null)
		{
			child.PushThis();
			return 1;
		}

		return 0;
    }
		
	public virtual void SetText(string text)
	{

	}

    protected virtual void FillAmount(float t)
    {
    }
    #endregion

    #region Unref Func

    protected void UnRefFunctions()
    {
		if (_Type == null)
        {
            return;
        }

        if (_Lua == null)
        {
            return;
        }

        LuaInfo info = null;

        bool apprear = TryGetLuaInfoValue(_Type, out info);
        if (!apprear)
        {
            return;
        }

        info.RefCount--;

        if (info.RefCount > 0)
        {
            return;
        }

        _Lua.L_Unref(LuaDef.LUA_REGISTRYINDEX, info.MetaFunction);
        _Lua.L_Unref(LuaDef.LUA_REGISTRYINDEX, info.Metatable);
        _pfnTable.Remove(info);
    }

    protected virtual void OnRefLua()
    {

    }

    protected virtual void OnUnrefLua()
    {

    }

    #endregion

    #endregion

    public virtual void RefLua(int dwParentLuaIndex = 0)
    {
        if (_luaIndex == 0 && LibCore.GetLuaContex() != null && LibCore.GetLuaContex().Lua != null)
        {
            ms_LuaObjCount++;

			ILuaState lua = LibCore.GetLuaContex().Lua;
			lua.NewTable();
			if (dwParentLuaIndex != 0)
			{
				lua.PushString("parent");
				lua.RawGetI(LuaDef.LUA_REGISTRYINDEX, dwParentLuaIndex);
				lua.SetTable(-3);
			}
			_luaIndex = lua.L_Ref(LuaDef.LUA_REGISTRYINDEX);
			PushThis();
			lua.PushString("_ref");
			_pUserDataHandle = lua.PushLightUserData(this);

			lua.SetTable(-3);
			lua.Pop(1);

			RefFunctions();

			OnRefLua();
        }
    }

    public virtual void UnrefLua()
    {
        if (_luaIndex > 0 && _Lua != null)
        {
			LuaStackeCheck.CheckBegin(_Lua);
            OnUnrefLua();

			ManualUnRegister ();

            PushThis();

			if (_Lua.Type(-1) == LuaType.LUA_TTABLE)
            {
				//setmetatable的另一种方式 此时上面压着一个table
                _Lua.GetGlobal("TraceMt");//[2]
                _Lua.SetMetaTable(-2);
                
                _Lua.PushString("_ref");//[3]
                _Lua.PushBoolean(false);//[4]
                _Lua.RawSet(-3);
            }

            _Lua.Pop(1);
			_Lua.L_Unref(LuaDef.LUA_REGISTRYINDEX, _luaIndex);
            _luaIndex = 0;
            ms_LuaObjCount--;
			LuaStackeCheck.CheckEnd(_Lua,0);
        }
    }

	#region p invoke

	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
	static int GetFunctionSample(IntPtr l)
	{
		LibCore.GetLuaContex().Lua.PushString("Hello world!");
		return 1;
	}
	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
	static int SetFunctionSample(IntPtr l)
	{
        LuaObject self = GetLuaObject(_Lua, 1);
        if (self == null)
        {
            return 0;
        }

        string strName = _Lua.L_CheckString(2);
        self.gameObject.name = strName;

		return 0;
	}
	/// <summary>
	/// get local pos
	/// </summary>
   
	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int GetLocalPosition(IntPtr l)
    {
        ILuaState lua = _Lua;
        LuaObject self = GetLuaObject(lua);
        if (self == null)
        {
            return 0;
        }

        LuaObject obj = self;

        if (obj == null)
        {
            return 0;
        }

        Transform trans = obj.CachedTrans;

        lua.PushNumber(trans.localPosition.x);
        lua.PushNumber(trans.localPosition.y);
        lua.PushNumber(trans.localPosition.z);

        return 3;
    }

	/// <summary>
	/// set local rotate
	/// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int SetLocalRotate(IntPtr l)
    {
        ILuaState lua = _Lua;
        LuaObject self = GetLuaObject(lua);
        if (self == null)
        {
            return 0;
        }

        LuaObject obj = self;

        if (obj == null)
        {
            return 0;
        }

        Transform trans = obj.CachedTrans;

        Vector3 delta = Vector3.zero;
		delta.x = (float)lua.L_CheckNumber(2);
		delta.y = (float)lua.L_CheckNumber(3);
		delta.z = (float)lua.L_CheckNumber(4);

		trans.localEulerAngles = delta;

        return 0;
    }

	/// <summary>
	/// get local rotate
	/// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int GetLocalRotate(IntPtr l)
    {
        ILuaState lua = _Lua;
        LuaObject self = GetLuaObject(lua);
        if (self == null)
        {
            return 0;
        }

        LuaObject obj = self;

        if (obj == null)
        {
            return 0;
        }

        Transform trans = obj.CachedTrans;

        lua.PushNumber(trans.localEulerAngles.x);
        lua.PushNumber(trans.localEulerAngles.y);
        lua.PushNumber(trans.localEulerAngles.z);

        return 3;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int SetLocalScale(IntPtr l)
    {
        ILuaState lua = _Lua;
        LuaObject self = GetLuaObject(lua);
        if (self == null)
        {
            return 0;
        }

        LuaObject obj = self;

        if (obj == null)
        {
            return 0;
        }

        Transform trans = obj.CachedTrans;

        Vector3 delta = Vector3.zero;

		
		delta.x = (float)lua.L_CheckNumber(2);
		delta.y = (float)lua.L_CheckNumber(3);
		delta.z = (float)lua.L_CheckNumber(4);

 		trans.localScale = delta;
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int GetLocalScale(IntPtr l)
    {
        ILuaState lua = _Lua;
        LuaObject self = GetLuaObject(lua);
        if (self == null)
        {
            return 0;
        }

        LuaObject obj = self;

        if (obj == null)
        {
            return 0;
        }

        Transform trans = obj.CachedTrans;

        lua.PushNumber(trans.localScale.x);
        lua.PushNumber(trans.localScale.y);
        lua.PushNumber(trans.localScale.z);

        return 3;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int GetPosition(IntPtr l)
    {
        ILuaState lua = _Lua;
        LuaObject self = GetLuaObject(lua);
        if (self == null)
        {
            return 0;
        }

        LuaObject obj = self;

        if (obj == null)
        {
            return 0;
        }

        Transform trans = obj.CachedTrans;

        lua.PushNumber(trans.position.x);
        lua.PushNumber(trans.position.y);
        lua.PushNumber(trans.position.z);

        return 3;
    }

    /// <summary>
    /// 设置强制位置
    /// </summary>
	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int SetPosition(IntPtr l)
    {
        ILuaState lua = _Lua;
        LuaObject self = GetLuaObject(lua);
        if (self == null)
        {
            return 0;
        }

        LuaObject obj = self;

        if (obj == null)
        {
            return 0;
        }

        Transform trans = obj.CachedTrans;

		float x = (float)lua.L_CheckNumber(2);
		float y = (float)lua.L_CheckNumber(3);
		float z = (float)lua.L_CheckNumber(4);

        trans.position = new Vector3(x, y, z);
        return 0;
    }

	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
	static int SetName(IntPtr l)
	{
		ILuaState lua = _Lua;
        LuaObject self = GetLuaObject(lua);
        if (self == null)
        {
            return 0;
        }

        LuaObject obj = self;

        if (obj == null)
        {
            return 0;
        }

        Transform trans = obj.CachedTrans;

		string name = lua.L_CheckString(2);

        trans.gameObject.name = name;
		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int SetActive(IntPtr l)
    {
        ILuaState lua = _Lua;
        LuaObject self = GetLuaObject(lua);
        if (self == null)
        {
            return 0;
        }

        LuaObject obj = self;

        if (obj == null)
        {
            return 0;
        }

        Transform trans = obj.CachedTrans;

		bool activeValue = lua.ToBoolean(2);

        trans.gameObject.SetActive(activeValue);

        return 0;
    }

	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int IsActived(IntPtr l)
    {
        ILuaState lua = _Lua;
        LuaObject self = GetLuaObject(lua);
        if (self == null)
        {
            return 0;
        }

        LuaObject obj = self;

        if (obj == null)
        {
            return 0;
        }

        Transform trans = obj.CachedTrans;

        lua.PushBoolean(trans.gameObject.activeSelf);

        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int SetParent(IntPtr l)
    {
        ILuaState lua = _Lua;
        LuaObject self = GetLuaObject(lua);
        if (self == null)
        {
            return 0;
        }

        LuaObject obj = self;

        if (obj == null)
        {
            return 0;
        }

        Transform trans = obj.CachedTrans;

        LuaObject parent = GetLuaObject(lua, 2);
        if (parent == null)
        {
            trans.parent = null;
            return 0;
        }

        Vector3 pos = trans.localPosition;
        Quaternion rot = trans.localRotation;

        trans.parent = parent.transform;

        trans.localPosition = pos;
        trans.localRotation = rot;

        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int GetParent(IntPtr l)
    {
        ILuaState lua = _Lua;
        LuaObject self = GetLuaObject(lua);
        if (self == null)
        {
            return 0;
        }

        LuaObject obj = self;

        if (obj == null)
        {
            return 0;
        }

        Transform trans = obj.CachedTrans;
        if (trans.parent == null)
        {
            lua.PushNil();
            return 1;
        }
        LuaObject parent = trans.parent.GetComponent<LuaObject>();
        if (parent == null)
        {
            parent = trans.parent.gameObject.AddComponent<LuaObject>();
            parent.RefLua(0);
        }

        parent.PushThis();
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetClick(IntPtr l)
    {

		LuaObject self = GetLuaObject (_Lua);

		if (self == null)
		{
			return 0;
		}

        if (self._pfnOnClick > 0)
        {
            UnBind(ref self._pfnOnClick);
        }

        if (_Lua.Type(2) == LuaType.LUA_TFUNCTION)
        {
            _Lua.PushValue(2);
            self._pfnOnClick = _Lua.L_Ref(LuaDef.LUA_REGISTRYINDEX);
        }

        return 0;
    }

	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
	static int Lua_GetClick(IntPtr l)
    {
        LuaObject self = GetLuaObject(_Lua,1);
        if (self == null)
        {
            return 0;
        }

        _Lua.RawGetI(LuaDef.LUA_REGISTRYINDEX, self._pfnOnClick);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetDrag(IntPtr l)
    {
		LuaObject self = GetLuaObject(_Lua,1);
		if (self == null)
        {
            return 0;
        }

        _Lua.RawGetI(LuaDef.LUA_REGISTRYINDEX, self._pfnOnDrag);
        return 1;
    }

	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetDrag(IntPtr l)
    {
        LuaObject self = GetLuaObject(_Lua);
		if (self == null)
        {
            return 0;
        }

        if (self._pfnOnDrag != 0)
        {
            UnBind(ref self._pfnOnDrag);
        }

        if (_Lua.Type(2) == LuaType.LUA_TFUNCTION)
        {
            _Lua.PushValue(2);
            self._pfnOnDrag = _Lua.L_Ref(LuaDef.LUA_REGISTRYINDEX);
        }

        return 0;
    }

	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
	static int Lua_GetDragStart(IntPtr l)
	{
        LuaObject self = GetLuaObject(_Lua,1);
        if (self == null)
		{
			return 0;
		}

        _Lua.RawGetI(LuaDef.LUA_REGISTRYINDEX, self._pfnOnDragStart);
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetDragStart(IntPtr l)
    {
        LuaObject self = GetLuaObject(_Lua);
		if (self == null)
        {
            return 0;
        }

        if (self._pfnOnDragStart != 0)
        {
            UnBind(ref self._pfnOnDragStart);
        }

        if (_Lua.Type(2) == LuaType.LUA_TFUNCTION)
        {
            _Lua.PushValue(2);
            self._pfnOnDragStart = _Lua.L_Ref(LuaDef.LUA_REGISTRYINDEX);
        }

        return 0;
    }

	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
	static int Lua_GetDragEnd(IntPtr l)
    {
        LuaObject self = GetLuaObject(_Lua,1);
		if (self == null)
        {
            return 0;
        }

        _Lua.RawGetI(LuaDef.LUA_REGISTRYINDEX, self._pfnOnDragEnd);
        return 1;
    }

	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetDragEnd(IntPtr l)
    {
        LuaObject self = GetLuaObject(_Lua);
		if (self == null)
        {
            return 0;
        }

        if (self._pfnOnDragEnd != 0)
        {
            UnBind(ref self._pfnOnDragEnd);
        }

        if (_Lua.Type(2) == LuaType.LUA_TFUNCTION)
        {
            _Lua.PushValue(2);
            self._pfnOnDragEnd = _Lua.L_Ref(LuaDef.LUA_REGISTRYINDEX);
        }

        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetPress(IntPtr l)
    {
        LuaObject self = GetLuaObject(_Lua,1);
        if (self == null)
        {
            return 0;
        }

        _Lua.RawGetI(LuaDef.LUA_REGISTRYINDEX, self._pfnOnPress);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetPress(IntPtr l)
    {
        LuaObject self = GetLuaObject(_Lua);
        if (self == null)
        {
            return 0;
        }

        if (self._pfnOnPress != 0)
        {
            UnBind(ref self._pfnOnPress);
        }

        if (_Lua.Type(2) == LuaType.LUA_TFUNCTION)
        {
            _Lua.PushValue(2);
            self._pfnOnPress = _Lua.L_Ref(LuaDef.LUA_REGISTRYINDEX);
        }

        return 0;
    }

	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
	static int FindChild(IntPtr l)
    {
        ILuaState lua = _Lua;
        LuaObject self = GetLuaObject(lua);

		if (self == null)
        {
            Debug.Log("Get Lua Object failed");
            lua.PushNil();
			return 1;
        }

        LuaObject obj = self;
        Transform trans = obj.CachedTrans;

        string name = lua.L_CheckString(2);

        Transform child = trans.Find(name);
        if (child == null)
        {
            lua.PushNil();
            return 1;
        }

        LuaObject childObj = child.GetComponent<LuaObject>();

        if (childObj == null)
        {
            childObj = LuaObject.CreateObject(child.gameObject);
        }

        childObj.PushThis();

        return 1;
    }
	/// <summary>
	/// run time use
	/// restrict use
	/// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int AddComponent(IntPtr l)
    {
		ILuaState lua = _Lua;
        LuaObject self = GetLuaObject(lua);
        if (self == null)
        {
            return 0;
        }

        LuaObject obj = self;
		Transform trans = obj.CachedTrans;

		string className = lua.L_CheckString(2); 

		Debug.LogError("AddComponent(className) Obsolete in Unity 5.x ");

        return 0;
    }

    #region components
    /// <summary>
    /// 朝向目标(typeof(table) or (x, y, z))
    /// </summary>
	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int LookAt(IntPtr l)
    {
		ILuaState lua = _Lua;
        LuaObject self = GetLuaObject(lua);
        if (self == null)
        {
            return 0;
        }
			
        LuaObject obj = self;

        if (obj == null)
        {
            return 0;
        }

        Transform trans = obj.CachedTrans;

        if (lua.Type(2) == LuaType.LUA_TTABLE)
        {
            LuaObject target = GetLuaObject(lua, 2);

            if (target != null)
            {
                trans.LookAt(target.gameObject.transform.position);

                Vector3 angles = trans.localEulerAngles;
                angles.x = 0;
                angles.z = 0;
                trans.localEulerAngles = angles;
            }

            return 0;
        }

        Vector3 vec3 = Vector3.zero;
		
		vec3.x = (float)lua.L_CheckNumber(2);
		vec3.y = (float)lua.L_CheckNumber(3);
		vec3.z = (float)lua.L_CheckNumber(4);

        trans.LookAt(vec3);

        vec3 = trans.localEulerAngles;
        vec3.x = 0;
        vec3.z = 0;
        trans.localEulerAngles = vec3;

        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int GetLuaComponent(IntPtr l)
	{
		ILuaState lua = _Lua;
        LuaObject self = GetLuaObject(lua);
        if (self == null)
        {
            return 0;
        }
			
        LuaObject obj = self;

        if (obj == null)
        {
            return 0;
        }

        Transform trans = obj.CachedTrans;

        string className = lua.L_CheckString(2);

        LuaObject luaBehaviour = trans.gameObject.GetComponent(className) as LuaObject;

        if (luaBehaviour == null)
        {
            Debug.LogWarning("AddComponent failed not found class name " + className);
            return 0;
        }

        luaBehaviour.RefLua(0);

        luaBehaviour.PushThis();

        return 1;
    }
    #endregion
   
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int GetInstanceID(IntPtr l)
    {
		ILuaState lua = _Lua;
        LuaObject self = GetLuaObject(lua);
        if (self == null)
        {
            return 0;
        }
			
        LuaObject obj = self;

        if (obj == null)
        {
            return 0;
        }

        Transform trans = obj.CachedTrans;

        lua.PushInteger(trans.gameObject.GetInstanceID());

        return 1;
    }

	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
	static int GetName(IntPtr l)
    {
        LuaObject self = GetLuaObject(_Lua);
		if (self == null)
        {
            return 0;
        }

        _Lua.PushString(self.gameObject.name);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int SetLocalPosition(IntPtr l)
    {
        LuaObject self = GetLuaObject(_Lua);
        if (self == null)
        {
            Debug.LogWarning("SetLocalPosition Error");
            return 0;
        }

        float x = (float)_Lua.L_CheckNumber(2);
        float y = (float)_Lua.L_CheckNumber(3);
        float z = (float)_Lua.L_CheckNumber(4);

        Transform trans = self.CachedTrans;

        trans.localPosition = new Vector3(x, y, z);

        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int GetChildCount(IntPtr l)
    {
        LuaObject self = GetLuaObject(_Lua);
        if (self == null)
        {
            Debug.LogWarning("SetLocalPosition Error");
            return 0;
        }

        int count = self.CachedTrans.childCount;
        _Lua.PushNumber(count);

        return 1;
    }

	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
	static int GetChild(IntPtr l)
    {
        LuaObject self = GetLuaObject(_Lua);
        if (self == null)
        {
            Debug.LogWarning("SetLocalPosition Error");
            return 0;
        }

        int index = (int)_Lua.L_CheckNumber(2);

		Transform trans = self.CachedTrans.GetChild(index);

        if (trans == null)
        {
            return 0;
        }

        LuaObject obj = trans.GetComponent<LuaObject>();
        if (obj == null)
        {
            obj = LuaObject.CreateObject(trans.gameObject);
        }

        obj.PushThis();
        return 1;
    }

	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
	static int IsActiveInHierarchy(IntPtr l)
    {
		ILuaState lua = _Lua;
        LuaObject self = GetLuaObject(lua);
        if (self == null)
        {
            return 0;
        }
			
        LuaObject obj = self;

        if (obj == null)
        {
            return 0;
        }

        Transform trans = obj.CachedTrans;

        lua.PushBoolean(trans.gameObject.activeInHierarchy);

        return 1;
    }

    #endregion

    #region register methods
    protected virtual void ManualRegister()
    {
        AddFunction("GetFunctionSample", GetFunctionSample);
        AddFunction("SetFunctionSample", SetFunctionSample);

        AddFunction("SetLocalPosition", SetLocalPosition);

        AddFunction("GetLocalPosition", GetLocalPosition);

        AddFunction("SetLocalRotate", SetLocalRotate);

        AddFunction("GetLocalRotate", GetLocalRotate);

        AddFunction("SetLocalScale", SetLocalScale);

        AddFunction("GetLocalScale", GetLocalScale);

        AddFunction("GetPosition", GetPosition);

        AddFunction("SetPosition", SetPosition);

		AddFunction("SetName", SetName);

		AddFunction("GetName", GetName);

		AddFunction("SetActive", SetActive);

		AddFunction("IsActived", IsActived);

        AddFunction("SetParent", SetParent);

        AddFunction("GetParent", GetParent);

		AddFunction("FindChild", FindChild);

		AddFunction("AddComponent", AddComponent);

		AddFunction("LookAt", LookAt);

		AddFunction("IsActiveInHierarchy", IsActiveInHierarchy);

		AddFunction("GetLuaComponent", GetLuaComponent);

		AddFunction("GetGUID", GetInstanceID);

		AddFunction("GetChild", GetChild);

        AddFunction("GetChildCount", GetChildCount);

        // defclick
        AddFunction("GetClick", Lua_GetClick);
        AddFunction("SetClick", Lua_SetClick);

        // drag
        AddFunction("GetDrag", Lua_GetDrag);
        AddFunction("SetDrag", Lua_SetDrag);

        // drag start
        AddFunction("GetDragStart", Lua_GetDragStart);
        AddFunction("SetDragStart", Lua_SetDragStart);

        // drag end
        AddFunction("GetDragEnd", Lua_GetDragEnd);
        AddFunction("SetDragEnd", Lua_SetDragEnd);

        AddFunction("SetPress", Lua_SetPress);
        AddFunction("GetPress", Lua_GetPress);
    }

    protected virtual void ManualUnRegister()
    {
        UnBind(ref _pfnOnClick);
        UnBind(ref _pfnOnDragStart);
        UnBind(ref _pfnOnDragEnd);
        UnBind(ref _pfnOnPress);
        UnBind(ref _pfnOnDrag);
    }
    #endregion

    #region LuaBind functions

    protected static void UnBind(ref int pfnFunc)
    {
        LuaContex contex = LibCore.GetLuaContex();
        if (contex == null)
        {
            return;
        }

        ILuaState lua = contex.Lua;
        if (lua == null)
        {
            return;
        }

        if (pfnFunc <= 0)
        {
            return;
        }

        lua.L_Unref(LuaDef.LUA_REGISTRYINDEX, pfnFunc);
        pfnFunc = -1;
    }

    protected static bool Bind(ref int result, int index)
    {
        if (result > 0)
        {
            UnBind(ref result);
        }

        result = Bind(index);
        if (result <= 0)
        {
            return false;
        }

        return true;
    }

    protected static int Bind(int index)
    {
        ILuaState lua = _Lua;
        if (lua == null)
            return -1;

        if (lua.Type(index) != LuaType.LUA_TFUNCTION)
        {
            return -1;
        }

        lua.PushValue(index);
        return lua.L_Ref(LuaDef.LUA_REGISTRYINDEX);
    }
    #endregion 
    public override string ToString()
    {
        string parentName = string.Empty;
        for (Transform p = transform; p != null; p = p.parent)
        {
            parentName = string.Format("{0}/{1}", p.name, parentName);
        }
        return parentName;
    }
}
