// Stand-in for NGUI's UIScrollView and UIDragScrollView (Tasharen's NGUI add-on, which cannot be had), as far as the
// basic widgets reach them: moving the view shifts its panel's clip offset the other way; UpdatePosition keeps the
// content inside the clip region; drags on a UIDragScrollView move its scroll view.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        UIPanel panel = GetComponent<UIPanel>();
        panel.clipOffset -= new Vector2(relative.x, relative.y);
    }

    public void UpdatePosition()
    {
        UIPanel panel = GetComponent<UIPanel>();
        Vector4 c = panel.baseClipRegion;
        if (c.z <= 0f || c.w <= 0f) return;
        Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, false);
        float x = c.x + panel.clipOffset.x, y = c.y + panel.clipOffset.y;
        MoveRelative(new Vector3(Fit(b.min.x, b.max.x, x - c.z * 0.5f, x + c.z * 0.5f), Fit(b.min.y, b.max.y, y - c.w * 0.5f, y + c.w * 0.5f), 0f));
    }

    // Offset that brings [min, max] inside [lo, hi], or, when larger, makes it cover [lo, hi].
    static float Fit(float min, float max, float lo, float hi)
    {
        bool larger = max - min > hi - lo;
        if (larger ? min > lo : min < lo) return lo - min;
        if (larger ? max < hi : max > hi) return hi - max;
        return 0f;
    }
}

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;

    void OnDrag(Vector2 delta)
    {
        if (scrollView == null) return;
        scrollView.MoveRelative(delta * UIRoot.GetPixelSizeAdjustment(gameObject));
        scrollView.UpdatePosition();
    }
}
