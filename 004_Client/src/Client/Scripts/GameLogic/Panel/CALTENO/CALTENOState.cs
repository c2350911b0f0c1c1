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
using Game.Common;
using UniLua;

/// <summary>
/// 状态集合 可以独立销毁加载 一般用来处理可以独立加载卸载的窗口
/// </summary>
public class CALTENOState
{
    /// <summary>
    /// Registry index used with RawGetI and L_Unref to resolve and release the integer callback
    /// references created by LuaBase.Bind.
    /// </summary>
    private const int LuaRegistryIndex = -10000;

    /// <summary>
    /// Per-panel record kept in _uis: name, path, the two Lua callback references (0 means none)
    /// and the spawned CALTENORoot, with _isLoading set while a spawn is pending.
    /// </summary>
    class SUIDesc
    {
        public string _uiName;
        public string _uiPath;
        public int _pfnLoaded; //int指向的Lua中的函数，在HUIManager：LoadUI的时候传进来的，相当这个函数的入口地址
        public int _pfnUnloaded; //同上
        public CALTENORoot _uiPanel;//该窗口的UIRoot，每个窗口对应一个UIRoot
        public bool _isLoading;
        /// <summary>
        /// Unref这两个会进入地址对应的函数，赋0即nullptr
        /// </summary>
        public void Clear()
        {
            // Without a live Lua context, the references are left as they are.
            var pLua = LibCore.GetLuaContex().Lua;
            if (pLua != null)//因为从LUA层加载进来，所以被LUA那边引用到了（ref id），所以虽然应用层已经释放了引用，但是lua层没有释放引用那边。应用层isDispose 但是luaref指向的luaOj 并未释放
            {
                // Zeroing each reference after release makes a second Clear do nothing.
                if (this._pfnUnloaded != 0)
                {
                    pLua.L_Unref(LuaRegistryIndex, this._pfnUnloaded);//手动释放这个引用了
                    _pfnUnloaded = 0;
                }
                if (this._pfnLoaded != 0)
                {
                    pLua.L_Unref(LuaRegistryIndex, this._pfnLoaded);//手动释放这个引用了
                    _pfnLoaded = 0;
                }
            }
        }
    }

    /// <summary>
    /// 该集合的状态集的名字
    /// </summary>
    /// <value></value>
    public string name { get; set; }

    //存储了当前该状态集里的UI组（父节点）数据
    private System.Collections.Generic.Stack<CALTENORoot> _midStack;
    /// <summary>
    /// 所有的UI组的父节点
    /// </summary>
    private GameObject _root;

    /// <summary>
    /// One entry per panel name, found by linear search in GetUIDesc.
    /// </summary>
    private PList<SUIDesc> _uis;//存储了所有UI组的信息
    /// <summary>
    /// 功能显示：根据这套UI组显示窗口所属数据名称  
    /// 窗口名字，UI资源路径， Lua的资源表索引
    /// </summary>
    private CALTENORoot AddPanel(GameObject uiPanel,int pfnLoaded,int pfnUnloaded)
    {
        CALTENORoot uiRoot = uiPanel.GetComponent<CALTENORoot>();
        uiRoot.ConstructUI(0, uiRoot);
        return null;
    }

    /// <summary>
    /// EventUILoaded用到了，用于执行spawnLoad要执行的lua回调函数
    /// </summary>
    /// <param name="uiDesc"></param>
    private void Call_UILoaded(SUIDesc uiDesc)
    {
        // A zero reference means no callback. The function is fetched from the registry and called
        // with the panel as its only argument, expecting no results.
        if (uiDesc._pfnLoaded != 0)
        {
            var pLua = LibCore.GetLuaContex().Lua;//把对应的lua文件的导出函数放到这个全局的lua state 里面（包括相关资源表）
            pLua.RawGetI(LuaRegistryIndex, uiDesc._pfnLoaded);
            uiDesc._uiPanel.PushThis();
            //拿到了对应回调函数/lua文件的函数了
            if (pLua.PCall(1, 0, 0) != ThreadStatus.LUA_OK)
            {                
                // On failure the error message is on top of the stack; popping it keeps the Lua
                // stack balanced.
                Debug.LogError(string.Format("CALTENOState:Call_UILoaed exception,panelName = {0},error = {1}", uiDesc._uiPanel.name, pLua.ToString(-1)));
                pLua.Pop(1);
            }
        }
    }

    /// <summary>
    /// UnLoadPanel用了，同上
    /// </summary>
    /// <param name="uiDesc"></param>
    private void Call_UIUnloaded(SUIDesc uiDesc)
    {
        if (uiDesc._pfnUnloaded != 0)
        {
            var pLua = LibCore.GetLuaContex().Lua;
            pLua.RawGetI(LuaRegistryIndex, uiDesc._pfnUnloaded);
            // The unload callback receives the panel's name string, not the panel, so it can also
            // run for entries whose panel never arrived.
            pLua.PushString(uiDesc._uiName);
            if (pLua.PCall(1, 0, 0) != ThreadStatus.LUA_OK)
            {                
                Debug.LogError(pLua.ToString(-1));
                pLua.Pop(1);
            }
        }
    }

    /// <summary>
    /// 清除数据,离开该状态集调用
    /// </summary>
    public void Clear()
    {
        // Each entry's unload callback runs before its references are released. Its panel is then
        // deconstructed and destroyed at once, while the state's root GameObject is kept.
        _midStack.Clear();
        for (int i = 0; i < _uis.Size; i++)
        {
            SUIDesc uiDesc = _uis[i];
            Call_UIUnloaded(uiDesc);
            uiDesc.Clear();

            if (uiDesc._uiPanel != null)
            {
                uiDesc._uiPanel.DeConstructUI();
                GameObject.DestroyImmediate(uiDesc._uiPanel.gameObject);
            }
        }
        _uis.Clear();
    }

    /// <summary>
    /// 创建单个UI数据描述器
    /// </summary>
    /// <param name="name">每个窗口唯一标记</param>
    /// <param name="path">对应的ui资源路径</param>
    /// <param name="pfnLoaded">资源表索引</param>
    /// <param name="pfnUnloaded">资源表索引</param>
    /// <returns></returns>
    private SUIDesc CreateUIDesc(string name, string path, int pfnLoaded, int pfnUnloaded)
    {
        //每个ui具体资源对应一个HUIState 
        SUIDesc desc = GetUIDesc(name);
        // An existing entry keeps its original path; only its callbacks are replaced.
        if (desc == null)
        {
            desc = new SUIDesc();
            desc._uiName = name;
            desc._uiPath = path;
            _uis.Add(desc);
        }

        {
            var pLua = LibCore.GetLuaContex().Lua;//把对应的lua文件的导出函数放到这个全局的lua state 里面（包括相关资源表）
            // Old references are released before the new ones are stored. Example: loading "Bag"
            // twice frees the first call's pair, so any later loaded callback comes from the
            // second call.
            if (desc._pfnUnloaded != 0)
            {
                //有新的对应到资源表（是相同资源表），之前释放的时候直接给资源表摧毁，但是这个ref machine并没有销毁，所以要。。
                pLua.L_Unref(LuaRegistryIndex, desc._pfnUnloaded);//释放，因为已经新的了
                desc._pfnUnloaded = 0;                
            }
            if (desc._pfnLoaded != 0)
            {
                pLua.L_Unref(LuaRegistryIndex, desc._pfnLoaded);//手动释放这个引用了,释放，因为已经新的了
                desc._pfnLoaded = 0;
            }

            desc._pfnLoaded = pfnLoaded;
            desc._pfnUnloaded = pfnUnloaded;
            return desc;
        }
    }
    //新Load出来的panel直接在这里面dodo
    private void EventUILoaded(string path, string name, CALTENORoot uiRoot)
    {
        Vector3 localPos = uiRoot.transform.localPosition;
        Vector3 localScale = uiRoot.transform.localScale;
        // Assigning transform.parent keeps the world transform, so the local position and scale
        // set by SpawnLoad are saved first and restored afterwards.
        uiRoot.transform.parent = _root.transform; //因为状态集接管了它的生命周期，所以spawnload 出来的不能被内存清理清理掉了
        uiRoot.transform.localPosition = localPos;
        uiRoot.transform.localScale = localScale;
        uiRoot.ResPath = path;  

        // The entry can be gone if the panel was unloaded, or the state cleared, during the load;
        // the loaded callback is then not run.
        SUIDesc desc = GetUIDesc(name);
        if(desc == null)
        {
            Debug.LogWarning("some unexcepted error happened.");
            return;
        }

        // Clearing _isLoading marks the entry loaded; the callback fetched next is whichever
        // reference the latest LoadPanel stored.
        desc._uiPanel = uiRoot;
        desc._isLoading = false;
        float time_uiload_start = Time.realtimeSinceStartup;
        Call_UILoaded(desc);
        float time_uiload_end = Time.realtimeSinceStartup;
    }

    public string GetName()
    {
        // Returns the root GameObject's name, which NewState sets equal to the name property.
        return this._root.name;
    }
    //获取UI组的根节点
    public CALTENORoot GetPanel(string name)
    {
        SUIDesc desc = GetUIDesc(name);
        if (desc == null)
        {
            return null;
        }
        return desc._uiPanel;
    }
    //获取所有UI组的父节点
    public Transform GetRoot()
    {
        return _root.transform;
    }

    private SUIDesc GetUIDesc(string name)
    {
        for (int i = 0; i < _uis.Size; i++)
        {
            SUIDesc desc = _uis[i];
            if (desc._uiName == name)
            {
                return desc;
            }
        }
        return null;
    }

    public void Init(GameObject root)
    {
        _root = root;
        _uis = new PList<SUIDesc>();
        _midStack = new Stack<CALTENORoot>();
    }
    //获得当前状态集是否在视口上
    public bool IsActivied()
    {
        return _root.activeSelf;
    }
    //加载指定窗口的ui预设资源（就是UI组的父节点）
    //会判断该ui预设是否已加载，没有加载则加载，并触发窗口的回调
    public void LoadPanel(string name, string path, int pfnLoaded, int pfnUnloaded, Action<CALTENOState,string,string, Action<string,string,CALTENORoot>> asyncload)
    {
        // Callbacks are replaced even when the panel is already loaded, yet in that case no
        // callback runs and no load starts.
        SUIDesc desc = CreateUIDesc(name, path, pfnLoaded, pfnUnloaded);        

        //是否已经加载ui预设
        if (desc._uiPanel == null)
        {
            //是否包含窗口的状态集
            Transform transState = _root.transform.FindChild(name);
            // A child of the state root with this name is adopted and constructed synchronously,
            // and the loaded callback runs at once without the loader.
            if (transState != null)
            {
                desc._uiPanel = transState.GetComponent<CALTENORoot>();//这个组是有的，但是对应这个组的ui组配置没有赋值（服务器提供事件那种情况下）
                if (desc._uiPanel == null)
                {
                    Debug.LogWarning(string.Format("ui prefab {0} not have CALTENORoot script attach on it.", name));
                    return;
                }
                desc._uiPanel.ConstructUI(0, desc._uiPanel);
                Call_UILoaded(desc);
                return;
            }

            //异步
            //解决加载一半退出也调用回调的问题
            if (!desc._isLoading)
            {
                // While a spawn is pending, repeated calls only swap the callbacks; EventUILoaded
                // later calls the most recent loaded callback.
                desc._isLoading = true;
                //加载UI预设资源
                if (asyncload != null)//退出登陆之后是不会执行这个方法的，所以资源池没有emtpy
                {
                    asyncload(this, name, path, EventUILoaded);//执行了对应的prefab的加载，然后执行eventUILoadd，创初UIROOT以及执行对应的初始化（UI lua table（lua纯测试的时候找到对应的tag后存在lua里，这里获取了））
                }
            }
        }

    }

    //卸载UI
    public void UnLoadPanel(string name, Action<GameObject> unload)
    {
        SUIDesc uiDesc = GetUIDesc(name);
        if (uiDesc == null)
        {
            Debug.LogWarning("No such Panel " + name);
            return;
        }

        // The unload callback runs first, while the panel still exists. The panel is then
        // deconstructed and passed to unload, and finally the references are released and the
        // entry is removed.
        Call_UIUnloaded(uiDesc);

        if (uiDesc._uiPanel != null)
        {
            uiDesc._uiPanel.DeConstructUI();
            if(unload!=null)
            {
                unload(uiDesc._uiPanel.gameObject);
            }else
            {
                Debug.LogWarning("UnLoadPanel unload is null");
            }            
        }

        uiDesc.Clear();
        _uis.Remove(uiDesc);
    }

    //地图之上的，状态机转发过来可以统一处理。一直在调用
    public void OnPanelHide(CALTENORoot panel)
    {
        // Only the panel on top of the stack is popped; hiding any other panel leaves the stack
        // unchanged.
        if (_midStack.Count == 0)
        {
            return;
        }
        if (_midStack.Peek() != panel)
        {
            return;
        }
        PopPanel();
    }
    //地图之上的，状态机转发过来可以统一处理。一直在调用
    public void OnPanelShow(CALTENORoot panel)
    {
        PushPanel(panel);
    }

    /// <summary>
    /// Showing a panel pushes it and hides the previous top. Example: showing A then B gives [A, B]
    /// and hides A; hiding B pops it and shows A again. Showing the current top again is ignored,
    /// but a panel deeper in the stack is pushed a second time.
    /// </summary>
    private void PushPanel(CALTENORoot panel)
    {
        if (_midStack.Count == 0)
        {
            _midStack.Push(panel);
            return;
        }

        //switch to new
        CALTENORoot lastPanel = _midStack.Peek();
        if (lastPanel == panel)
        {
            return;
        }
            
        // Pushing before hiding means that if the hide reaches OnPanelHide, the old panel is no
        // longer on top and is not popped.
        _midStack.Push(panel);
        lastPanel.Hide();//隐藏的代码只有两种情况才会调用  1.进入了别的窗口 2.关闭自己本身
    }

    public CALTENORoot PeepPanel()
    {
        // Returns null for an empty stack and before Init.
        if(_midStack == null || _midStack.Count == 0)
        {
            return null;
        }
        return _midStack.Peek();
    }

    private void PopPanel()
    {
        // Popping before Show means that if the show reaches OnPanelShow, the panel is already on
        // top and PushPanel ignores it.
        _midStack.Pop();
        if (_midStack.Count != 0)
        {
            CALTENORoot uiRoot = _midStack.Peek();
            if (uiRoot != null)
            {
                uiRoot.Show();//1.进入了别的窗口 2.关闭自己本身
            }
        }
    }

    public void SetActive(bool value)
    {
        // Activation applies to the whole state root and therefore to every panel under it.
        _root.SetActive(value);
    }
}
