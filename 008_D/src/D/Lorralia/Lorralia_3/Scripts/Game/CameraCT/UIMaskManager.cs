/*
 * Keeps a pool of full-screen mask panels that callers open by layer, depth, color and fade mode,
 * and close by the integer index `OpenMask` returns. `OpenMask` reuses the first slot whose `Used`
 * flag is clear, or creates, initializes and appends a new `MaskUI`. Each `MaskUI` asks
 * `ObjSpawnManager` for the panel named by `ms_UIMaskName` and places it under the shared mask
 * root. Once the object exists, `ApplyData` pushes the stored layer, depth and color into it.
 * `Close` returns the object to the spawn manager but keeps the slot, while `DestroyAllMask`
 * finalizes every slot and releases the list.
 */
using Game.Common;
using Engine.Resource;
using Engine.Utility;
using UnityEngine;
using System;

/// <summary>
/// `Normal` shows the mask at its final color at once; `FadeIn` starts at alpha 0 and `FadeOut` at
/// alpha 1, both tweening to the requested alpha.
/// </summary>
public enum ActionType
{
    Normal,
    FadeIn,
    FadeOut
}

public partial class UIMaskManager : Singleton<UIMaskManager>
{
    /// <summary>
    /// One pooled mask slot: `Used` marks it as taken, and `Index` is the handle given to callers,
    /// kept across reuse.
    /// </summary>
    public class MaskUI
    {
        private string m_PanelRootName = "mask_ui_panel";
        private string m_Mask = "mask";
        private string m_GameMainName = "game_main";
        
        private int m_Index;
        private bool m_Used;
        private bool m_Active;
        private string m_PanelName;
        private GameObject m_MaskUiPanel;

        private GameObject m_Obj;
        private MaskUIComponent m_MaskComponent;
        private Transform m_GameMainTrans;

        private EGameLayer m_Layer;
        private int m_Depth;
        private Vector4 m_Color;
        private ActionType m_Action;

        public int Index
        {
            get { return m_Index; }
            set { m_Index = value; }
        }

        public bool Used
        {
            get { return m_Used; }
            set { m_Used = value; }
        }

        private bool Active
        {
            get { return m_Active; }
            set
            {
                if (m_Active != value)
                {
                    if (null != m_Obj)
                    {
                        m_Obj.SetActive(value);
                    }
                    m_Active = value;
                }
            }
        }


        /// <summary>
        /// Handle of the current or pending load; while `m_Obj` is null, a non-empty handle means a
        /// load can still be cancelled.
        /// </summary>
        private ResHandle m_ResHandle = ResHandle.Empty;

        public void Close()
        {
            UnloadPanel();
            // `UnloadPanel` has already cleared `m_Obj`, so this does not call `SetActive`;
            // clearing `Used` lets `GetOneMaskUI` hand the slot out again.
            Active = false;
            Used = false;
        }

        public void Open(EGameLayer layer, int depth, Vector4 color, ActionType action= ActionType.Normal)
        {
            m_Layer = layer;
            m_Depth = depth;
            m_Color = color;
            m_Action = action;

            // Set before loading so that `OnPanelLoaded`, if it runs later, knows to apply the
            // data.
            Active = true;
            Used = true;

            LoadPanel(ms_UIMaskName);
            // If the object is already present when `LoadPanel` returns, data is applied here;
            // otherwise `OnPanelLoaded` applies it.
            if (null != m_Obj)
            {
                ApplyData();
            }
        }

        public void Final()
        {
            UnloadPanel();

            m_PanelRootName = null;
            m_MaskComponent = null;
            m_MaskUiPanel = null;
        }

        /// <summary>
        /// Only looks things up while no object is loaded. If `game_main` or the root is missing it
        /// warns and returns, and later panels are then not reparented.
        /// </summary>
        public void Init()
        {
            if (null == m_Obj)
            {
                GameObject gameMain = GameObject.Find(m_GameMainName);
                if (null == gameMain)
                {
                    Debug.LogWarning("MaskUI gameMain is null");
                    return;
                }
                m_GameMainTrans = gameMain.transform;

                m_MaskUiPanel = GameObject.Find(m_PanelRootName);
                if (null == m_MaskUiPanel)
                {
                    Debug.LogWarning("MaskUI m_MaskUiPanel is null");
                    return;
                }

                Transform maskUiPanelTrans = m_MaskUiPanel.transform;
                maskUiPanelTrans.parent = gameMain.transform;
                maskUiPanelTrans.localPosition = Vector3.zero;
                maskUiPanelTrans.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// The `Vector4` color converts to `Color` implicitly, e.g. (0,0,0,0.6) becomes black at
        /// 60% alpha. Fading is delegated to a `MaskUIComponent` on the child `mask`, which is
        /// added if it is missing.
        /// </summary>
        private void ApplyData()
        {
            Util.SetLayer(m_Obj, (int)m_Layer, true);
            UIPanel uiPanel = m_Obj.GetComponentInChildren<UIPanel>();
            if (null != uiPanel)
            {
                uiPanel.depth = m_Depth;

                if (null != m_MaskUiPanel)
                {
                    UIRect uiRect = m_MaskUiPanel.GetComponent<UIRect>();
                    if (null != uiRect)
                    {
                        uiPanel.mStaticUIRectParent = uiRect;
                    }
                }
            }
            Transform maskTransform = m_Obj.transform.Find(m_Mask);
            if (null != maskTransform)
            {
                UISprite sprite = maskTransform.GetComponent<UISprite>();
                if (null != sprite)
                {
                    sprite.color = m_Color;
                }

                m_MaskComponent = maskTransform.gameObject.GetComponent<MaskUIComponent>();
                if (null == m_MaskComponent)
                {
                    m_MaskComponent = maskTransform.gameObject.AddComponent<MaskUIComponent>();
                }
                m_MaskComponent.Set(m_Action, m_Color);
                
            }
        }

        private void LoadPanel(string panelName)
        {
            // A different, non-empty previous name is unloaded first; after `Close` the name is
            // empty, so a reopen always requests a fresh object.
            if ((panelName != m_PanelName) && !string.IsNullOrEmpty(m_PanelName))
            {
                UnloadPanel();
            }

            m_PanelName = panelName;

            if (string.IsNullOrEmpty(m_PanelName))
            {
                return;
            }

            m_ResHandle = ResHandle.CreateResHandle(m_PanelName, EResType.UIResource, 0);

            ObjSpawnManager.Instance.CreateObject(m_ResHandle, OnPanelLoaded);
        }

        /// <summary>
        /// Callback from `ObjSpawnManager`: puts the object under the mask root with zero local
        /// offset and unit scale.
        /// </summary>
        private void OnPanelLoaded(ResHandle handle, UnityEngine.Object obj)
        {
            m_Obj = obj as GameObject;
            if (null == m_Obj)
            {
                Debug.LogWarning("MaskUI OnPanelLoaded faild " + handle.Name);
                return;
            }

            Transform panelTrans = m_Obj.transform;
            if (null != m_MaskUiPanel)
            {
                panelTrans.parent = m_MaskUiPanel.transform;
            }
            panelTrans.localPosition = Vector3.zero;
            panelTrans.localScale = Vector3.one;

            if (Active)
            {
                ApplyData();
            }
        }

        public void UnloadPanel()
        {
            if (null != m_Obj)
            {
                ObjSpawnManager.Instance.DestoryObject(m_Obj, false);
                m_Obj = null;
            }
            else if (!m_ResHandle.IsEmpty)
            {
                // Still loading: cancel so this callback cannot deliver an object to a closed
                // slot.
                ObjSpawnManager.Instance.CancelObject(m_ResHandle, OnPanelLoaded);
            }
            m_ResHandle = ResHandle.Empty;
            m_PanelName = string.Empty;
        }
    }

    #region Property

    public static string UIMaskName
    {
        get { return ms_UIMaskName; }
        set { ms_UIMaskName = value; }
    }

    #endregion

    #region Function
    public override void Clear()
    {
        DestroyAllMask();
    }

    /// <summary>
    /// A new slot's index is the list size after adding, so indices start at 1: the first mask gets
    /// 1, the second 2.
    /// </summary>
    public int OpenMask(EGameLayer layer, int depth, Vector4 color,ActionType action = ActionType.Normal)
    {
        MaskUI mask = GetOneMaskUI();
        if (null == mask)
        {
            mask = new MaskUI();
            mask.Init();
            
            if (null == m_MaskList)
            {
                m_MaskList = new PList<MaskUI>();
            }
            m_MaskList.Add(mask);
            mask.Index = m_MaskList.Size;
        }

        mask.Open(layer,depth,color, action);
        return mask.Index;
    }

    /// <summary>
    /// Closes every slot carrying this index; an unknown index does nothing.
    /// </summary>
    public void CloseMask(int index)
    {
        for (int i = 0; i < m_MaskList.Size; ++i)
        {
            if (index == m_MaskList[i].Index)
            {
                m_MaskList[i].Close();
            }
        }
    }

    public void DestroyAllMask()
    {
        if (null != m_MaskList)
        {
            for (int i = 0; i < m_MaskList.Size; ++i)
            {
                m_MaskList[i].Final();
            }
            m_MaskList.Release();
        }
    }

    #endregion

    #region Member
    private PList<MaskUI> m_MaskList = new PList<MaskUI>();
    public static string ms_UIMaskName = "panel_mask";
    #endregion

    #region Help
    /// <summary>
    /// Returns the first unused slot in list order, or null when all are used.
    /// </summary>
    private MaskUI GetOneMaskUI()
    {
        if (null != m_MaskList)
        {
            for (int i = 0; i < m_MaskList.Size; ++i)
            {
                if (m_MaskList[i].Used == false)
                {
                    return m_MaskList[i];
                }
            }
        }
        return null;
    }
    #endregion
}
