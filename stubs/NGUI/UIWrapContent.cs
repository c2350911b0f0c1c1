// Stand-in for NGUI's UIWrapContent (Tasharen's NGUI add-on, which cannot be had) and the community UIBetterGrid built
// on it: the children stand itemSize apart along the scroll view's axis, and a child that leaves the clip region by
// more than half the row's length goes to the other end, so the row never ends.
using System.Collections.Generic;
using UnityEngine;

public class UIWrapContent : MonoBehaviour
{
    public int itemSize = 100;
    [System.NonSerialized] readonly List<Transform> mChildren = new List<Transform>();

    bool horizontal
    {
        get
        {
            UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
            return sv == null || sv.movement != UIScrollView.Movement.Vertical;
        }
    }

    void Start()
    {
        UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
        if (sv != null) sv.restrictWithinPanel = false;
        SortBasedOnScrollMovement();
    }

    void Update() { WrapContent(); }

    public void SortBasedOnScrollMovement()
    {
        bool h = horizontal;
        Collect();
        mChildren.Sort((a, b) => h ? a.localPosition.x.CompareTo(b.localPosition.x) : b.localPosition.y.CompareTo(a.localPosition.y));
        ResetChildPositions(h);
    }

    public void SortAlphabetically()
    {
        Collect();
        mChildren.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        ResetChildPositions(horizontal);
    }

    void Collect()
    {
        mChildren.Clear();
        for (int i = 0; i < transform.childCount; ++i) mChildren.Add(transform.GetChild(i));
    }

    void ResetChildPositions(bool h)
    {
        for (int i = 0; i < mChildren.Count; ++i)
            mChildren[i].localPosition = h ? new Vector3(i * itemSize, 0f, 0f) : new Vector3(0f, -i * itemSize, 0f);
        WrapContent();
    }

    public void WrapContent()
    {
        UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
        if (panel == null || mChildren.Count == 0) return;
        Vector3[] c = panel.worldCorners;
        Vector3 center = transform.InverseTransformPoint((c[0] + c[2]) * 0.5f);
        bool h = horizontal;
        float extents = itemSize * mChildren.Count * 0.5f;
        foreach (Transform t in mChildren)
        {
            Vector3 p = t.localPosition;
            float d = h ? p.x - center.x : p.y - center.y;
            float shift = d < -extents ? extents * 2f : d > extents ? -extents * 2f : 0f;
            if (shift == 0f) continue;
            if (h) p.x += shift; else p.y += shift;
            t.localPosition = p;
        }
    }
}

public class UIBetterGrid : UIWrapContent
{
}
