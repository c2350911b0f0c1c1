using System.Collections.Generic;
using UnityEngine;

// A list of ItemNum items shown by a few recycled cells (its children, and those added): the cells stand itemSize
// apart along the axis of the scroll view above; cell k shows one of the items k, k + cells, k + 2 * cells ... that the
// view reaches, and onUpdateItem(item, cell, k) runs whenever a cell takes another item. The view is kept within the
// items. CenterOn brings an item to OffectFactor of the view's length (0.5: the centre), gliding there with the
// spring strength MoveSpeedFactor when asked and SprintAni allows it.
public class UIEndlessList : MonoBehaviour
{
    public delegate void OnUpdateItem(int index, Transform item, int orgIndex);

    public static float OffectFactor = 0.5f;
    public static float MoveSpeedFactor = 8f;

    public int itemSize = 100;
    public bool SprintAni = true;
    public OnUpdateItem onUpdateItem;
    private List<Transform> m_Cells;
    private readonly List<int> m_Shown = new List<int>();
    private int m_ItemNum;
    private UIScrollView m_Scroll;

    public int ItemNum
    {
        get { return m_ItemNum; }
        set { m_ItemNum = Mathf.Max(0, value); }
    }

    private List<Transform> Cells
    {
        get
        {
            if (m_Cells == null)
            {
                m_Cells = new List<Transform>();
                for (int i = 0; i < transform.childCount; ++i) m_Cells.Add(transform.GetChild(i));
                ResetShown();
            }
            return m_Cells;
        }
    }

    private bool Horizontal
    {
        get { return m_Scroll.movement != UIScrollView.Movement.Vertical; }
    }

    private void Awake()
    {
        m_Scroll = NGUITools.FindInParents<UIScrollView>(gameObject);
        m_Scroll.restrictWithinPanel = false;
    }

    private void Update()
    {
        Reposition();
    }

    // the view's start and end along the list: the distance from item 0's place, growing with the index
    private void View(out float from, out float to)
    {
        Vector3[] c = m_Scroll.GetComponent<UIPanel>().worldCorners;
        Vector3 a = transform.InverseTransformPoint(c[1]), b = transform.InverseTransformPoint(c[3]);
        from = Horizontal ? a.x : -a.y;
        to = Horizontal ? b.x : -b.y;
    }

    // where the view may start: from the first item's edge to where it ends at the last one's
    private float ClampStart(float start, float length)
    {
        float half = itemSize * 0.5f;
        return Mathf.Clamp(start, -half, Mathf.Max(-half, m_ItemNum * itemSize - half - length));
    }

    private Vector3 ScrollBy(float delta)
    {
        return Horizontal ? new Vector3(-delta, 0f, 0f) : new Vector3(0f, delta, 0f);
    }

    private void ResetShown()
    {
        m_Shown.Clear();
        for (int i = 0; i < m_Cells.Count; ++i) m_Shown.Add(-1);
    }

    private void UpdateItems(bool force)
    {
        List<Transform> cells = Cells;
        int n = cells.Count;
        if (n == 0) return;
        float from, to;
        View(out from, out to);
        int first = Mathf.Clamp(Mathf.FloorToInt((from + itemSize * 0.5f) / itemSize), 0, Mathf.Max(0, m_ItemNum - n));
        for (int k = 0; k < n; ++k)
        {
            int index = first + ((k - first) % n + n) % n;
            Transform cell = cells[k];
            bool show = index < m_ItemNum;
            if (cell.gameObject.activeSelf != show) cell.gameObject.SetActive(show);
            if (!show) { m_Shown[k] = -1; continue; }
            float z = cell.localPosition.z;
            cell.localPosition = Horizontal ? new Vector3(index * itemSize, 0f, z) : new Vector3(0f, -index * itemSize, z);
            if (m_Shown[k] == index && !force) continue;
            m_Shown[k] = index;
            if (onUpdateItem != null) onUpdateItem(index, cell, k);
        }
    }

    // the view back within the items, the cells on the items it reaches
    public void Reposition()
    {
        float from, to;
        View(out from, out to);
        float d = ClampStart(from, to - from) - from;
        if (d != 0f) m_Scroll.MoveRelative(ScrollBy(d));
        UpdateItems(false);
    }

    public void ForceUpdateAll()
    {
        UpdateItems(true);
    }

    public void ResetPosition()
    {
        float from, to;
        View(out from, out to);
        m_Scroll.MoveRelative(ScrollBy(-itemSize * 0.5f - from));
        UpdateItems(false);
    }

    public void CenterOn(int index, bool anim)
    {
        float from, to;
        View(out from, out to);
        Vector3 move = ScrollBy(ClampStart(index * itemSize - OffectFactor * (to - from), to - from) - from);
        if (anim && SprintAni)
        {
            SpringPanel.Begin(m_Scroll.gameObject, m_Scroll.transform.localPosition + move, MoveSpeedFactor);
            return;
        }
        m_Scroll.MoveRelative(move);
        UpdateItems(false);
    }

    // the item is not wholly in view
    public bool ShouldMove(int index)
    {
        float from, to;
        View(out from, out to);
        return index * itemSize - itemSize * 0.5f < from || index * itemSize + itemSize * 0.5f > to;
    }

    public void AddChild(Transform child)
    {
        child.SetParent(transform, false);
        Cells.Add(child);
        ResetShown();
    }

    // the cell leaves the list (hidden), for its owner to use or destroy
    public void RemoveChild(Transform child)
    {
        if (!Cells.Remove(child)) return;
        child.gameObject.SetActive(false);
        ResetShown();
    }

    public void ClearChild()
    {
        foreach (Transform cell in Cells) Destroy(cell.gameObject);
        m_Cells.Clear();
        ResetShown();
    }

    // destroys one cell that shows no item
    public void ReleaseChild()
    {
        int k = Cells.Count > 0 ? m_Shown.LastIndexOf(-1) : -1;
        if (k < 0) return;
        Destroy(m_Cells[k].gameObject);
        m_Cells.RemoveAt(k);
        ResetShown();
    }
}
