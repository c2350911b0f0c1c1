/*
 * Tree of debug console panels: subclasses override the empty OnClick, Update and OnDraw hooks and
 * are placed by Add under a slash-separated path. Add creates a plain ConsoleNode for each missing
 * folder segment, reuses any existing child with a matching name, and gives the leaf node the last
 * segment as its name, with parent links set both ways.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 面板节点
/// </summary>
public class ConsoleNode
{
    #region Members
    /// <summary>
    /// 节点名称
    /// </summary>
    protected string m_Name = string.Empty;
    /// <summary>
    /// 节点名称
    /// </summary>
    public virtual string Name
    {
        get { return m_Name; }
    }

    /// <summary>
    /// 父节点
    /// </summary>
	public ConsoleNode m_Parent = null;
    /// <summary>
    /// 子节点
    /// </summary>
	public List<ConsoleNode> m_Children = null;
    #endregion
    #region 方法
    /// <summary>
    /// 鼠标点击
    /// </summary>
    public virtual void OnClick()
    {
    }
    /// <summary>
    /// 每帧刷新
    /// </summary>
    public virtual void Update()
    {
    }
    /// <summary>
    /// 绘制
    /// </summary>
    /// <param name="rect"></param>
    public virtual void OnDraw(Rect rect)
    {
    }
    /// <summary>
    /// 添加节点
    /// </summary>
    /// <param name="path"></param>
    /// <param name="node"></param>
    /// <returns></returns>
    public bool Add(string path, ConsoleNode node)
    {
        // A null node is rejected before anything else happens, so no children list or folders are
        // created for it.
        if (node == null)
        {
            return false;
        }

        if (m_Children == null)
        {
            m_Children = new List<ConsoleNode>();
        }

        // path must be non-null. Only the first '/' is used here, and the rest of the path is
        // passed down recursively.
        int pos = path.IndexOf('/');
        //非路径
        if (pos == -1)
        {
            // Leaf names are not checked, so adding the same leaf name twice appends two children.
            node.m_Name = path;
            node.m_Parent = this;
            m_Children.Add(node);
        }
        //路径
        else
        {
            //分割为2部分
            string folder = path.Substring(0, pos);

            ConsoleNode child = null;
            for (int i = 0; i < m_Children.Count; i++)
            {
                // The first child whose name matches is reused as the folder, even if it is a
                // panel rather than a plain folder node.
                if (folder == m_Children[i].m_Name)
                {
                    child = m_Children[i];
                    break;
                }
            }

            //创建子节点
            if (child == null)
            {
                child = new ConsoleNode();
                child.m_Name = folder;
                child.m_Parent = this;
                m_Children.Add(child);
            }

            ++pos;
            // For example, "Debug/Basic" finds or creates folder "Debug" and then adds the node
            // there as "Basic". A trailing slash, as in "Debug/", gives the node an empty name.
            child.Add(path.Substring(pos, path.Length - pos), node);
        }

        return true;
    }

    #endregion
}
