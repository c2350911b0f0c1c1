// System namespace
using System;
using System.Collections;
using System.Collections.Generic;

// UnityEngine namespace
using UnityEngine;

// Engine namespace
using Engine.Utility;
using Engine.Resource;
using Engine.Hotfix;
using Engine.CALTENO;
using UniLua;
using Game.Common;

/// <summary>
/// CALTENOManager，全局的Lua接口，提供C#和Lua之间交互的接口。Net模块只提供这个接口核心。
/// </summary>
public class CALTENOManager : LuaSingleton<CALTENOManager>
{
    protected override void ManualRegister()
    {
        // The base class registers its own entries first, and the Lua names below are added after
        // them.
        base.ManualRegister();

        //添加全局Lua的接口
        AddFunction("Load", Lua_Load);
        AddFunction("UnLoad", Lua_UnLoad);
        AddFunction("SetDefault", Lua_SetDefault);
        AddFunction("UseState", Lua_UseState);
        AddFunction("UseDefault", Lua_UseDefault);
        AddFunction("AddChild", Lua_AddChild);
        AddFunction("CloneUI", Lua_CloneUI);
        AddFunction("DestroyUI", Lua_DestroyUI);

        AddFunction("ClearState", Lua_ClearState);
        AddFunction("SetFontData", Lua_SetFontData);
        AddFunction("GetTopPanel", Lua_GetTopPanel);
        AddFunction("SetAnchorAniData", Lua_SetAnchorAniData);
        AddFunction("PassTopParent", Lua_PassTopParent);
        AddFunction("SetNGUIParam", Lua_SetNGUIParam);
        AddFunction("LockUI", Lua_LockUI);
        AddFunction("AddWhiteList", Lua_AddWhiteList);
        AddFunction("RemoveWhiteList", Lua_RemoveWhiteList);
    }

    /// <summary>
    /// All UI state is static and shared by every caller: _pCurState is the visible state,
    /// _pDefState is used when a caller names no state, and _states holds the named states, while
    /// the state Init creates for "Global" lives only in _gState.
    /// </summary>
    static CALTENOState _pCurState = null;
    static CALTENOState _pDefState = null;
    static PList<CALTENOState> _states = new PList<CALTENOState>();
    static string globalStateName = "Global";
    static CALTENOState _gState = null;      //全局状态机
    /// <summary>
    /// Set by Init and used by NewState as the parent of every state root, so Init must run before
    /// any state is created.
    /// </summary>
    static GameObject _uiRoot = null;
    /// <summary>
    /// Pairs a resource handle with the callback ObjSpawnManager runs once the spawned object is
    /// ready.
    /// </summary>
    class LoadingTask
    {
        public ResHandle handle;
        public Action<ResHandle, UnityEngine.Object> resLoaded;
    }

    static List<UILabel> _wishvaluePool = new List<UILabel>();

    static List<UILabel> _wordPool = new List<UILabel>();
    /// <summary>
    /// Spawn requests that have not yet been handed to ObjSpawnManager.
    /// </summary>
    static Queue<LoadingTask> _loadingQueue = new Queue<LoadingTask>();

    /// <summary>
    /// Starts at most one pending spawn per call; SpawnLoad's completion callback calls it again on
    /// every path, so each finished load, successful or not, releases the next queued task.
    /// </summary>
    static void UpdateLoadingQueue()
    {
        if (_loadingQueue.Count > 0)
        {
            var task = _loadingQueue.Dequeue();
            ObjSpawnManager.Instance.CreateObject(task.handle,task.resLoaded);
        }
    }

    /// <summary>
    /// Queues a spawn of the prefab at path; when it arrives it is renamed to name, given an
    /// identity local transform, constructed as its own CALTENORoot and passed to pfnOnLoaded as
    /// (path, name, root).
    /// </summary>
    static void SpawnLoad(CALTENOState uiState,string name,string path, Action<string,string,CALTENORoot> pfnOnLoaded)
    {
        Action<ResHandle, UnityEngine.Object> uiLoaded = (handle, obj) =>
        {
            GameObject uiPanel = obj as GameObject;
            if (uiPanel != null)
            {
                GameObject uiPanelObj = uiPanel;
                uiPanelObj.name = name;
                uiPanelObj.transform.localPosition = Vector3.zero;
                uiPanelObj.transform.localScale = Vector3.one;
                uiPanelObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
                // Without a CALTENORoot the caller's callback is skipped, but the queue is still
                // advanced so later loads are not stalled.
                CALTENORoot uiRoot = uiPanelObj.GetComponent<CALTENORoot>();
                if (uiRoot == null)
                {
                    Debug.LogWarning(string.Format("ui prefab {0} not have CALTENORoot script attach on it.", path));
                    UpdateLoadingQueue();
                    return;
                }

                // Construction happens before the callback, so the state's EventUILoaded receives
                // a ready panel.
                uiRoot.ConstructUI(0, uiRoot);
                pfnOnLoaded(path,name, uiRoot);


            }
            else
            {
                // A null or non-GameObject result falls through to the queue update below.
                Debug.LogWarning("can't find ui prefab:" + path);
            }

            UpdateLoadingQueue();
        };

        var resHandle = ResHandle.CreateResHandle(path, EResType.UI);

        var task = new LoadingTask();
        task.handle = resHandle;
        task.resLoaded = uiLoaded;
        _loadingQueue.Enqueue(task);
        // The task starts immediately when it is the only pending entry; otherwise it waits until
        // an earlier completion callback dequeues it.
        if (_loadingQueue.Peek() == task)//立即启动
        {
            UpdateLoadingQueue();
        }
    }
    /// <summary>
    /// Passed to CALTENOState.UnLoadPanel as its destroy step, which runs after the panel has been
    /// deconstructed.
    /// </summary>
    static void SpawnUnload(GameObject gameOjb)
    {
        ObjSpawnManager.Instance.DestoryObject(gameOjb);//没有处理资源释放          
    }

    /// <summary>
    /// 清除数据,登录离开时候处理
    /// </summary>
    public void Clear()
    {
        // Each state runs its panels' unload callbacks and destroys the panels before the list is
        // dropped. The state Init created is kept only in _gState, so its panels are not cleared
        // here; only the reference to it is dropped.
        for (int i = 0; i < _states.Size; ++i)
        {
            _states[i].Clear();
        }
        // Afterwards UseDefault needs a fresh SetDefault, and lookups of "Global" return null
        // until Init runs again.
        _states.Clear();
        _pCurState = null;
        _pDefState = null;
        _gState = null;
        _wordPool.Clear();
    }

    /// <summary>
    /// 创建UI状态集合（独立的UI集合窗口）
    /// </summary>
    /// <param name="name">名字唯一</param>
    /// <returns>状态集合</returns>
    static CALTENOState NewState(string name)
    {
        GameObject root = null;

        // An existing child with the same name is reused, so a state recreated after Clear binds
        // to the GameObject left under the UI root instead of adding a second one.
        Transform tranGameobj = _uiRoot.transform.FindChild(name);
        if(tranGameobj!=null)
        {
            root = tranGameobj.gameObject;
        }else
        {
            root = new GameObject();
            root.name = name;
            root.transform.parent = _uiRoot.transform;
            root.transform.localPosition = Vector3.zero;
            root.transform.localRotation = Quaternion.identity;
            root.transform.localScale = new Vector3(1,1,1);
        }

        root.layer = (int)ELayer.UI;
        CALTENOState uiState = new CALTENOState();
        uiState.Init(root);
        // New states start hidden; Init, UseDefault or UseState make one visible.
        uiState.SetActive(false);
        uiState.name = name;
        return uiState;
    }
    //新建状态，如果拥有则直接返回
    static CALTENOState CreateState(string name)
    {
        // Empty names return null; otherwise a lookup miss creates, registers and returns a hidden
        // state, so repeated calls with one name share a single state.
        if (string.IsNullOrEmpty(name)) return null;

        CALTENOState pUIState = GetUIState(name);
        if (pUIState == null)
        {
            pUIState = NewState(name);
            _states.Add(pUIState);
        }
        return pUIState;
    }

    public CALTENOState GetCurrentState()
    {
        return _pCurState;
    }

    public UILabel GetNameLabel()
    {
        UILabel uLabel = null;

        if (_wordPool.Count == 0)
        {
            // A new label is created under the default state's root, so SetDefault must have run;
            // its width is the widget's starting width plus 50.
            uLabel = _pDefState.GetRoot().gameObject.AddChild<UILabel>();

            uLabel.text = string.Empty;
            uLabel.gameObject.name = "EName";
            uLabel.fontSize = 12;
            uLabel.alignment = NGUIText.Alignment.Center;
            uLabel.width = uLabel.width + 50;
            uLabel.fontStyle = FontStyle.Bold;
            uLabel.effectStyle = UILabel.Effect.Outline;
            uLabel.depth = 5;
        }
        else
        {
            // Takes the most recently added pooled label, removing from the end of the list so no
            // elements shift.
            uLabel = _wordPool[_wordPool.Count - 1];
            _wordPool.RemoveAt(_wordPool.Count - 1);
        }

        // Both paths end by activating the label, so a reused one comes back visible.
        uLabel.gameObject.SetActive(true);

        return uLabel;
    }

    public GameObject GetRoot()
    {
        return _uiRoot;
    }
   
    public UISprite GetSprite()
    {
        // Every call adds a new sprite under the default state's root; nothing is reused.
        UISprite uiSprite = _pDefState.GetRoot().gameObject.AddChild<UISprite>();
        uiSprite.gameObject.name = "zsySprite";
        uiSprite.gameObject.SetActive(true);
        return uiSprite;
    }

    //获取状态集合
    static CALTENOState GetUIState(string name)
    {
        //特殊状态
        if (name == globalStateName)
        {
            return _gState;
        }

        // Linear search by name where the first match wins; names stay unique as long as states
        // are only made through CreateState.
        for (int i = 0; i < _states.Size; i++)
        {
            CALTENOState uiState = _states[i];
            if (uiState.name == name)
            {
                return uiState;
            }
        }
        return null;
    }

    /// <summary>
    /// Must be called before any state is created. It stores the root that NewState parents under,
    /// then creates and shows the Global state without making it current, so later state switches
    /// do not hide it unless Global itself is made current.
    /// </summary>
    public void Init(UIRoot uiRoot)
    {
        UIRoot pUIRoot = uiRoot;

        if (pUIRoot == null)
        {
            throw new Exception("Init UIManager Failed Not Found UIRoot Prefab.");
        }
        _uiRoot = pUIRoot.gameObject;


        _gState = NewState(globalStateName);
        _gState.SetActive(true);
    }

    //读一个ui预设从文件，放到对应的状态集合
    public static void LoadUI(string szStateName, string szUIName, string path, int pfnLoaded, int pfnUnloaded)
    {        
        //特殊状态，由管理机来告知状态机，自己的状态集合
        if (string.IsNullOrEmpty(szStateName))
        {
            // Example: after SetDefault("Main"), a load with no state name goes into "Main"; with
            // no default set it goes into "Global".
            szStateName = _pDefState != null ? _pDefState.GetName() : globalStateName;
        }

        CALTENOState p = GetUIState(szStateName);
        
        if (p == null)
        {
            // An unknown name creates a new hidden state, so loading into a state does not make it
            // visible.
            p = CreateState(szStateName);
        }

        // SpawnLoad is the loader the state calls when the panel is not loaded, not loading and
        // not already a child of the state root.
        p.LoadPanel(szUIName, path, pfnLoaded, pfnUnloaded,SpawnLoad);
    }

    #region Lua
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_AddChild(IntPtr nPtr)
    {        
        // Index 2 must hold a LuaObject. Its GameObject is moved under the default state's root,
        // which needs SetDefault to have run; assigning transform.parent keeps the world position.
        LuaObject chiLuaObj = LuaObject.GetLuaObject(LuaBase._Lua, 2);
        GameObject child = chiLuaObj.gameObject;
        
        GameObject parent = _pDefState.GetRoot().gameObject;
        child.transform.parent = parent.transform;
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_CloneUI(IntPtr nPtr)
    {
        // When index 2 is not a widget, no value is returned to Lua.
        CALTENOWidget widget = CALTENOWidget.GetWidgetFromLua(LuaBase._Lua,2);
        if (widget == null)
        {
            return 0;
        }
        // The clone is built against the source widget's HRoot and pushed as the single return
        // value; a CALTENOWidget is added first if the clone lacks one.
        GameObject newGO = GameObject.Instantiate(widget.gameObject);
        CALTENOWidget newWG = newGO.GetComponent<CALTENOWidget>();
        if (newWG == null)
        {
            newWG = newGO.AddComponent<CALTENOWidget>();
        }
        newWG.ConstructUI(0, widget.HRoot);
        newWG.PushThis();
		return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_DestroyUI(IntPtr nPtr)
    {
        CALTENOWidget widget = CALTENOWidget.GetWidgetFromLua(LuaBase._Lua, 2);
        if (widget != null)
        {
            Debug.LogWarning("Unsafe function");
            // The GameObject is destroyed within this call, so Lua must not use the widget
            // afterward.
            GameObject.DestroyImmediate(widget.gameObject);
        }

        return 0;
    }

    //窗口加载的接口
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_Load(IntPtr nPtr)
    {
        string state = string.Empty;
        // Index 2 is optional: anything but a string leaves state empty, and LoadUI then picks the
        // default state or Global.
        if (LuaBase._Lua.Type(2) == LuaType.LUA_TSTRING)//第3个有可能是nill
        {
            state = LuaBase._Lua.ToString(2);
        }
        // L_CheckString raises a Lua error when index 3 or 4 is not a string.
        string uiName = LuaBase._Lua.L_CheckString(3);
        string path = LuaBase._Lua.L_CheckString(4);
        // Both callbacks are required; if either is not a function, the load is skipped with a
        // warning and nothing is bound.
        if (LuaBase._Lua.Type(5) != LuaType.LUA_TFUNCTION)//第5个有可能是nill
        {
            Debug.LogWarning("Call UIManager:Load Failed. " + uiName);
            return 0;
        }

        if (LuaBase._Lua.Type(6) != LuaType.LUA_TFUNCTION)//第6个有可能是nill
        {
            Debug.LogWarning("Call UIManager:Load Failed. " + uiName);
            return 0;
        }

        // Bind turns each function into an integer reference that CALTENOState later fetches from
        // the Lua registry; a result of -1 stops the load.
        int pfnLoaded = LuaBase.Bind(5);
        if (pfnLoaded == -1) return 0;
        int pfnUnloaded = LuaBase.Bind(6);
        if (pfnUnloaded == -1) return 0;

        LoadUI(state, uiName, path, pfnLoaded, pfnUnloaded);

        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetDefault(IntPtr nPtr)
    {
        // Needs a string at index 2; SetDefault also switches the visible state to the new
        // default.
        string defStateName = LuaBase._Lua.L_CheckString(2);
        SetDefault(defStateName);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_UseDefault(IntPtr nPtr)
    {
        UseDefault();
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_UseState(IntPtr nPtr)
    {
        string state = LuaBase._Lua.L_CheckString(2);
        UseState(state);
        return 0;
    }


    //地图之上的，状态机转发过来可以统一处理。
    public void OnPanelHide(CALTENORoot panel)
    {
        // Only the current state tracks shown and hidden panels; with no current state, the event
        // is dropped.
        if (_pCurState != null) _pCurState.OnPanelHide(panel);
    }

    public void OnPanelShow(CALTENORoot panel)
    {
        if (_pCurState != null) _pCurState.OnPanelShow(panel);
    }
    //------------------卸载---------
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_UnLoad(IntPtr nPtr)
    {
        string state = string.Empty;
        // As in Lua_Load, a non-string at index 2 means the default state or Global.
        if (LuaBase._Lua.Type(2) == LuaType.LUA_TSTRING)//第3个有可能是nill
        {
            state = LuaBase._Lua.ToString(2);
        }
        string uiName = LuaBase._Lua.L_CheckString(3);

        UnLoad(state, uiName);

        return 0;
    }

    static void UnLoad(string szStateName, string szUIName)
    {
        //特殊状态，由管理机来告知状态机，自己的状态集合
        if (string.IsNullOrEmpty(szStateName))
        {
            szStateName = _pDefState != null ? _pDefState.GetName() : globalStateName;
        }

        // Unlike LoadUI, an unknown state is not created; the call warns and returns.
        CALTENOState p = GetUIState(szStateName);
        if (p == null)
        {
            Debug.LogWarning("No such state " + szStateName);
            return;
        }

        // SpawnUnload is the destroy step the state runs after the panel's unload callback and
        // deconstruction.
        p.UnLoadPanel(szUIName,SpawnUnload);
    }
    //----------------------------------
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_ClearState(IntPtr nPtr)
    {
        // Clears only the current state's panels; the state stays registered and current.
        if (_pCurState != null)
        {
            _pCurState.Clear();
        }
        return 0;
    }

    /// <summary>
    /// 透传给UIWidget 子节点是否直接找到顶层parent来执行OnMouseEvent
    /// 设置为true则子节点直接找到有注册过OnMouseEvent的顶层parent来执行
    /// 设置为false则每个节点都找到有注册过OnMouseEvent的节点来执行
    /// </summary>
	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
	static int Lua_PassTopParent(IntPtr l)
    {
        // Index 1 must resolve to the manager object, otherwise the call does nothing.
        CALTENOManager _this = LuaBase.GetLuaObject(LuaBase._Lua, 1) as CALTENOManager;
		if (_this == null) return 0;
		const int IDX_BOOL_ARG = 2;

        if(LuaBase._Lua.Type(IDX_BOOL_ARG) != LuaType.LUA_TBOOLEAN)
        {
            Debug.LogError("Lua_PassTopParent exception,arg can't be nil.");
            return 0;
        }

        // The flag is static on CALTENOWidget, so it applies to every widget at once.
        CALTENOWidget._passParentFromTop = LuaBase._Lua.ToBoolean(2);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetTopPanel(IntPtr nPtr)
    {
        // With a current state, exactly one value is returned: the top of its show stack, or nil
        // when that stack is empty. With no current state, nothing is pushed.
        if (_pCurState!=null)
        {
            CALTENORoot curPanel = _pCurState.PeepPanel();
            if(curPanel!=null)
            {
                curPanel.PushThis();                
            }
            else
            {
                LuaBase._Lua.PushNil();
            }
			return 1;
        }
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetFontData(IntPtr nPtr)
    {
        try
        {
            // i starts at 1 and is pre-incremented, so arguments are read from indices 2 to 10:
            // path, font name, size, style, effect, effect distance x and y, then spacing x and y.
            int i = 1;
            string path = LuaBase._Lua.ToString(++i);
            FontTypeData.FontData fontData = new FontTypeData.FontData(path);
            fontData.m_Family = FontType.UnityFont;
            fontData.m_FontName = LuaBase._Lua.ToString(++i);
            fontData.m_FontSize = (int)LuaBase._Lua.ToInteger(++i);
            // Style and effect arrive from Lua as integers and are cast to their enums.
            fontData.m_FontStyle = (FontStyle)(int)LuaBase._Lua.ToInteger(++i);
            fontData.m_EffectStyle = (UILabel.Effect)(int)LuaBase._Lua.ToInteger(++i);
            fontData.m_EffectDistance.x = (float)LuaBase._Lua.ToNumber(++i);
            fontData.m_EffectDistance.y = (float)LuaBase._Lua.ToNumber(++i);
            fontData.m_SpacingX = (int)LuaBase._Lua.ToInteger(++i);
            fontData.m_SpacingY = (int)LuaBase._Lua.ToInteger(++i);

            // Stored under path, the same key that was given to the FontData constructor.
            FontTypeData.SetFontData(path, fontData);
        }
        catch(Exception ex)
        {
            // Any exception is logged and swallowed, so Lua still gets a normal return with no
            // values.
            GameLog.LogError(string.Format("CALTENOManager:Lua_SetFontDatah hit Exception {0}", ex.ToString()));
        }
        return 0;
    }

    #endregion

    public void ReturnLabel(UILabel obj)
    {
        GameObject small = obj.gameObject;
        // The label's GameObject is destroyed at once, not kept for reuse.
        GameObject.DestroyImmediate(small);
    }

    public void ReturnNameLabel(UILabel obj)
    {
        GameObject small = obj.gameObject;
        // DestroyObject defers destruction to the end of the current frame, unlike the immediate
        // destroys in the neighbouring methods.
        GameObject.DestroyObject(small);
    }

    public void ReturnWishValueLabel(UILabel obj)
    {
        GameObject small = obj.gameObject;
        GameObject.DestroyImmediate(small);
    }

    //设置默认状态
    public static void SetDefault(string name)
    {
        if (string.IsNullOrEmpty(name)) return; //防止释放后无法切换到UI默认状态

        // Nothing changes when the name is already the default. Otherwise the state is looked up
        // or created, made the default, and shown through UseDefault, which hides the previous
        // current state.
        if (_pDefState == null || _pDefState.GetName() != name)
        {
            CALTENOState pUIState = GetUIState(name);
            if (pUIState == null)
            {
                pUIState = CreateState(name);
            }
            _pDefState = pUIState;
            UseDefault();            
        }
    }

    //使用默认状态
    public static void UseDefault()
    {
        // Needs _pDefState to be set. When it is already current nothing changes; otherwise the
        // old current state is hidden before the default is shown.
        if (_pCurState != null)
        {
            //如果已是当前状态
            if (_pCurState == _pDefState) return;
            //隐藏当前状态集合
            _pCurState.SetActive(false);
        }
        _pCurState = _pDefState;

        _pCurState.SetActive(true);
    }

    //使用指定状态
    public static void UseState(string name)
    {
        // Empty names are ignored; an unknown name creates the state, so UseState can make a new,
        // empty state visible.
        if (string.IsNullOrEmpty(name)) return;
        CALTENOState pUIState = GetUIState(name);
        if (pUIState == null)
        {
            pUIState = CreateState(name);
        }

        // Sameness is checked by name, so switching to the current state neither hides it nor
        // shows it again.
        if (_pCurState != null)
        {
            //如果已是当前状态
            if (_pCurState.name == name) return;
            //隐藏当前状态集合
            _pCurState.SetActive(false);
        }
        _pCurState = pUIState;

        _pCurState.SetActive(true);
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetAnchorAniData(IntPtr nPtr)
    {
        try
        {
            // Indices 2 to 7 map in order onto static tuning values of UIAnchorAni and
            // UIEndlessList; a failure part way leaves the earlier values set.
            UIAnchorAni.LightMoveOffect = (float)LuaBase._Lua.ToNumber(2);
            UIAnchorAni.HeavyMoveOffect = (float)LuaBase._Lua.ToNumber(3);
            UIAnchorAni.LigthMoveStrength = (float)LuaBase._Lua.ToNumber(4);
            UIAnchorAni.HeavyMoveStrength = (float)LuaBase._Lua.ToNumber(5);

            UIEndlessList.OffectFactor = (float)LuaBase._Lua.ToNumber(6);
            UIEndlessList.MoveSpeedFactor = (float)LuaBase._Lua.ToNumber(7);
        }
        catch (Exception ex)
        {
            GameLog.LogError(string.Format("CALTENOManager:Lua_SetAnchorAniData hit Exception {0}", ex.ToString()));
        }
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_LockUI(IntPtr nPtr)
    {
        // A missing or non-boolean argument counts as false and disables the whitelist.
        var bArg = false;
        if(LuaBase._Lua.Type(2)==LuaType.LUA_TBOOLEAN)
        {
            bArg = LuaBase._Lua.ToBoolean(2);
        }

        if(bArg)
        {
            CALTENOWidget.EnableWhiteList();
        }
        else
        {
            CALTENOWidget.DisableWhiteList();
        }
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_AddWhiteList(IntPtr nPtr)
    {
        string sArg = null;
        // A non-string argument is ignored without a warning.
        if (LuaBase._Lua.Type(2) == LuaType.LUA_TSTRING)
        {
            sArg = LuaBase._Lua.ToString(2);
        }

        if (sArg!=null)
        {
            CALTENOWidget.AddWhiteList(sArg);
        }
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_RemoveWhiteList(IntPtr nPtr)
    {
        // A non-string argument is ignored without a warning.
        string sArg = null;
        if (LuaBase._Lua.Type(2) == LuaType.LUA_TSTRING)
        {
            sArg = LuaBase._Lua.ToString(2);
        }

        if (sArg!=null)
        {
            CALTENOWidget.RemoveWhiteList(sArg);
        }
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetNGUIParam(IntPtr nPtr)
    {
        // Indices 2 to 9 set static NGUI draw and fill options in order; index 9 supplies one
        // reserved size that is shared by the Vector3, Vector2 and Color32 lists.
        UIDrawCall.mReuseDynamicMat = LuaBase._Lua.ToBoolean(2);
        UIDrawCall.mTrimThreshold = LuaBase._Lua.ToInteger(3);
        UIDrawCall.mTrimSizeRate = LuaBase._Lua.ToInteger(4);
        UIDrawCall.mBufferSizeForFill = LuaBase._Lua.ToInteger(5);
        UIGeometry.mUseBatchFill = LuaBase._Lua.ToBoolean(6);
        UIBasicSprite.mUseBatchFill = LuaBase._Lua.ToBoolean(7);
        UILabel.mUseBatchFill = LuaBase._Lua.ToBoolean(8);
        int reservedsizeforlargelist = LuaBase._Lua.ToInteger(9);
        BetterList<Vector3>.SpecailReservedSize = reservedsizeforlargelist;
        BetterList<Vector2>.SpecailReservedSize = reservedsizeforlargelist;
        BetterList<Color32>.SpecailReservedSize = reservedsizeforlargelist;

        return 0; 
    }
}
