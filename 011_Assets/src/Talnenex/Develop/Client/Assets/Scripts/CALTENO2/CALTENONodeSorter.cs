/*
 * Keeps a list of CALTENOFollow nodes. In every LateUpdate it shows or hides each auto-hiding node
 * by whether its target Lua object is visible, calls FollowUpdate on the visible ones, and then
 * sorts the list by the z of each follow position. AddNode also sorts right away, and RemoveNode
 * drops the first entry that matches. SortEnable is set to true in OnAwake and can be changed from
 * Lua with SetSortEnable. It gates only the sorting, not the show/hide pass. The list is released
 * when the object is destroyed.
 */
using System;
using UnityEngine;
using UniLua;

/// <summary>
/// 使用Obj方法绑定，按照Z值进行深度排序
/// </summary>
public class CALTENONodeSorter : LuaObject
{
    /// <summary>
    /// 简易结构图
    /// </summary>
    private struct SortNode
    {
        public CALTENOFollow caltenoFollow;              
        public UIWidget[] childWidgets;
        public Transform followNode
        {
            get
            {
                if (caltenoFollow != null)
                {
                    return caltenoFollow.TargetTrans;
                }
                return null;
            }
        }
    }

    #region Members

    /// <summary>
    /// 选择
    /// </summary>
    public bool SortEnable { get; set; }

    /// <summary>
    /// 替换排序的节点
    /// </summary>
    private BetterList<SortNode> m_SortNodes;
    /// <summary>
    /// Starts at 100 and only ever grows to the largest child widget count seen. Adding a node with
    /// 150 widgets raises it to 150, while one with 40 leaves it as it is.
    /// </summary>
    private int m_MaxChildWidget = 100;
    #endregion Members

    #region Override
    protected override void OnAwake()
    {
        base.OnAwake();

        SortEnable = true;
    }

    protected override void ManualRegister()
    {
        base.ManualRegister();

        AddFunction("SetSortEnable", Lua_SetSortEnable);
    }

    #endregion Override

    #region Lua_Func

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_SetSortEnable(IntPtr l)
    {
        var c = GetLuaObject(_Lua, 1) as CALTENONodeSorter;
        if (c == null)
        {
            return 0;
        }
        c.SortEnable = _Lua.ToBoolean(2);
        return 0;
    }

    #endregion Lua_Func


    #region Sorter

    static int SortByZ(SortNode a, SortNode b)
    {
        int c = 0;
        // When either follow is null the pair counts as equal, so null entries stay wherever the
        // sort puts them.
        if (a.caltenoFollow == null || b.caltenoFollow == null)
        {
            return c;
        }
        Vector3 pos = a.caltenoFollow.Position;
        // The sort is ascending: a node at z=1 comes before one at z=3, because CompareTo is
        // negative.
        c = pos.z.CompareTo(b.caltenoFollow.Position.z);
        return c;
    }

    void SortPanels()
    {
        if (m_SortNodes == null || !SortEnable)
        {
            return;
        }
        m_SortNodes.Sort(SortByZ);
    }

    /// <summary>
    /// 添加到树节点
    /// </summary>
    /// <param name="caltenoFollow"></param>
    public void AddNode(CALTENOFollow caltenoFollow)
    {
        if (caltenoFollow == null)
        {
            return;
        }
        if (m_SortNodes == null)
        {
            m_SortNodes = new BetterList<SortNode>();
        }
        SortNode node = new SortNode();
        node.caltenoFollow = caltenoFollow;

        // Passing true includes widgets on inactive children, so nodes that are hidden right now
        // are counted too.
        node.childWidgets = caltenoFollow.GetComponentsInChildren<UIWidget>(true);
        if (node.childWidgets != null)
        {
            m_MaxChildWidget = Mathf.Max(node.childWidgets.Length, m_MaxChildWidget);
            m_SortNodes.Add(node);
        }
        SortPanels();
    }

    public void RemoveNode(CALTENOFollow caltenoFollow)
    {
        if (caltenoFollow == null || m_SortNodes == null)
        {
            return;
        }
        for (int i = 0; i < m_SortNodes.size; i++)
        {
            if (m_SortNodes[i].caltenoFollow == caltenoFollow)
            {
                // Stops after the first match, so a follow that was added twice has to be removed
                // twice.
                m_SortNodes.RemoveAt(i);
                return;
            }
        }
    }

    private void LateUpdate()
    {
        if (m_SortNodes != null)
        {
            for (int i = 0; i < m_SortNodes.size; i++)
            {
                SortNode node = m_SortNodes[i];
                CALTENOFollow calteno = node.caltenoFollow;
                if (calteno == null)
                {
                    continue;
                }
                // Nodes with AutoHide off are skipped completely: they are not toggled and get no
                // FollowUpdate from here.
                if (calteno.AutoHide == false)
                {
                    continue;
                }

                LuaObject target = calteno.Target;
                if (target == null)
                {
                    continue;
                }
                if (target.LuaObjVisible())
                {
                    // activeSelf is checked first, so SetActive is only called when the state
                    // actually changes.
                    if (calteno.gameObject.activeSelf == false)
                    {
                        calteno.gameObject.SetActive(true);
                    }
                    m_SortNodes[i].caltenoFollow.FollowUpdate();
                }
                else
                {
                    if (calteno.gameObject.activeSelf == true)
                    {
                        calteno.gameObject.SetActive(false);
                    }
                }
            }
        }
        // Runs every frame. SortPanels returns at once when the list is null or sorting is
        // disabled.
        SortPanels();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (m_SortNodes != null)
        {
            m_SortNodes.Release();
        }
    }
    #endregion Sorter
}
