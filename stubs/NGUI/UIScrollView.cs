// Stand-in for NGUI's UIScrollView and UIDragScrollView (Tasharen's NGUI add-on, which cannot be had), with the game
// fork's MyMoveAbsolute/MyMoveRelative: moving the view shifts its panel's clip offset the other way; the content is
// kept inside the clip region along the axes the view moves on; drags on a UIDragScrollView move its scroll view.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted }

    public Movement movement = Movement.Horizontal;
    public bool restrictWithinPanel = true;
    public bool disableDragIfFits;

    public bool canMoveHorizontally { get { return movement != Movement.Vertical; } }
    public bool canMoveVertically { get { return movement != Movement.Horizontal; } }

    // the content is larger than the clip region along an axis the view moves on (or fitting does not matter)
    public bool shouldMove
    {
        get
        {
            if (!disableDragIfFits) return true;
            Vector4 c = GetComponent<UIPanel>().baseClipRegion;
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, false);
            return (canMoveHorizontally && b.size.x > c.z) || (canMoveVertically && b.size.y > c.w);
        }
    }

    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        UIPanel panel = GetComponent<UIPanel>();
        panel.clipOffset -= new Vector2(relative.x, relative.y);
    }

    // restrict: then keep the content inside the clip region at once
    public void MyMoveRelative(Vector3 relative, bool restrict)
    {
        MoveRelative(relative);
        if (restrict) RestrictWithinBounds(true);
    }

    // absolute: a move in world space
    public void MyMoveAbsolute(Vector3 absolute, bool restrict)
    {
        MyMoveRelative(transform.InverseTransformPoint(absolute) - transform.InverseTransformPoint(Vector3.zero), restrict);
    }

    // the content's top left corner to the clip region's top left corner
    public void ResetPosition()
    {
        Vector4 c = GetComponent<UIPanel>().baseClipRegion;
        Vector2 o = GetComponent<UIPanel>().clipOffset;
        Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, false);
        MoveRelative(new Vector3(canMoveHorizontally ? c.x + o.x - c.z * 0.5f - b.min.x : 0f, canMoveVertically ? c.y + o.y + c.w * 0.5f - b.max.y : 0f, 0f));
        UpdatePosition();
    }

    public void UpdatePosition()
    {
        if (restrictWithinPanel) RestrictWithinBounds(true);
    }

    // moves the content back inside the clip region, at once or springing there; false when it was inside
    public bool RestrictWithinBounds(bool instant)
    {
        UIPanel panel = GetComponent<UIPanel>();
        Vector4 c = panel.baseClipRegion;
        if (c.z <= 0f || c.w <= 0f) return false;
        Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, false);
        float x = c.x + panel.clipOffset.x, y = c.y + panel.clipOffset.y;
        Vector3 d = new Vector3(canMoveHorizontally ? Fit(b.min.x, b.max.x, x - c.z * 0.5f, x + c.z * 0.5f) : 0f,
            canMoveVertically ? Fit(b.min.y, b.max.y, y - c.w * 0.5f, y + c.w * 0.5f) : 0f, 0f);
        if (d.sqrMagnitude < 1e-6f) return false;
        if (instant) MoveRelative(d);
        else SpringPanel.Begin(gameObject, transform.localPosition + d, 13f);
        return true;
    }

    // Offset that brings [min, max] inside [lo, hi], or, when larger, makes it cover [lo, hi].
    static float Fit(float min, float max, float lo, float hi)
    {
        bool larger = max - min > hi - lo;
        if (larger ? min > lo : min < lo) return lo - min;
        if (larger ? max < hi : max > hi) return hi - max;
        return 0f;
    }

    internal void Drag(Vector2 delta)
    {
        if (!shouldMove) return;
        Vector3 d = delta * UIRoot.GetPixelSizeAdjustment(gameObject);
        if (!canMoveHorizontally) d.x = 0f;
        if (!canMoveVertically) d.y = 0f;
        MoveRelative(d);
        UpdatePosition();
    }
}

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;

    void OnDrag(Vector2 delta)
    {
        if (scrollView != null) scrollView.Drag(delta);
    }
}

// Springs a panel to a local position, moving its clip region with it; onFinished runs once it is there.
[RequireComponent(typeof(UIPanel))]
public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();

    public Vector3 target;
    public float strength = 10f;
    public OnFinished onFinished;

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null) sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }

    void Update()
    {
        Vector3 before = transform.localPosition;
        Vector3 after = Vector3.Lerp(before, target, 1f - Mathf.Exp(-strength * Time.deltaTime));
        bool done = (after - target).sqrMagnitude < 0.01f;
        if (done) after = target;
        transform.localPosition = after;
        GetComponent<UIPanel>().clipOffset -= new Vector2(after.x - before.x, after.y - before.y);
        if (!done) return;
        enabled = false;
        if (onFinished != null) onFinished();
    }
}
