// Stand-in for NGUI's NGUITools, NGUIMath and NGUIDebug (Tasharen's NGUI add-on, which cannot be had), with the game
// fork's GetUIRoot and 4-argument MarkParentAsChanged.
using UnityEngine;

public static class NGUITools
{
    public static T FindInParents<T>(GameObject go) where T : Component { return go != null ? FindInParents<T>(go.transform) : null; }

    public static T FindInParents<T>(Transform t) where T : Component
    {
        for (; t != null; t = t.parent)
        {
            T c = t.GetComponent<T>();
            if (c != null) return c;
        }
        return null;
    }

    public static GameObject GetRoot(GameObject go)
    {
        Transform t = go.transform;
        while (t.parent != null) t = t.parent;
        return t.gameObject;
    }

    public static UIRoot GetUIRoot(GameObject go) { return FindInParents<UIRoot>(go); }

    public static GameObject AddChild(GameObject parent)
    {
        GameObject go = new GameObject();
        Transform t = go.transform;
        t.parent = parent.transform;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        go.layer = parent.layer;
        return go;
    }

    public static T AddChild<T>(this GameObject parent) where T : Component
    {
        GameObject go = AddChild(parent);
        go.name = typeof(T).Name;
        return go.AddComponent<T>();
    }

    // The fork's form: the parent rect and panel are handed down instead of being looked up again.
    public static void MarkParentAsChanged(GameObject go, UIRect parentRect, UIPanel panel, bool force)
    {
        foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true))
        {
            UIPanel own = FindInParents<UIPanel>(w.gameObject);
            w.staticPanel = own != null && own.transform.IsChildOf(go.transform) ? own : panel;
            w.mChanged = true;
        }
    }

    public static Camera FindCameraForLayer(int layer)
    {
        int mask = 1 << layer;
        // Takes the first camera in Camera.allCameras whose culling mask includes the layer.
        // NGUI's own version tries the UICamera cameras and the main camera first.
        foreach (Camera cam in Camera.allCameras) if ((cam.cullingMask & mask) != 0) return cam;
        return null;
    }
}

public static class NGUIMath
{
    public static Bounds CalculateAbsoluteWidgetBounds(Transform t) { return Calculate(t, null, false); }
    public static Bounds CalculateRelativeWidgetBounds(Transform t, bool considerInactive) { return Calculate(t, t, considerInactive); }

    static Bounds Calculate(Transform t, Transform relativeTo, bool considerInactive)
    {
        Bounds b = new Bounds();
        bool any = false;
        foreach (UIWidget w in t.GetComponentsInChildren<UIWidget>(considerInactive))
        {
            if (!considerInactive && !w.enabled) continue;
            for (int i = 0; i < 4; ++i)
            {
                // The corners assume the widget's pivot is at its centre. NGUI's own bounds use
                // each widget's worldCorners, which follow its pivot.
                Vector3 p = w.transform.TransformPoint(new Vector3((i & 1) == 0 ? -w.width * 0.5f : w.width * 0.5f, i < 2 ? -w.height * 0.5f : w.height * 0.5f));
                if (relativeTo != null) p = relativeTo.InverseTransformPoint(p);
                if (any) b.Encapsulate(p); else { b = new Bounds(p, Vector3.zero); any = true; }
            }
        }
        return b;
    }
}

public static class NGUIDebug
{
    public static void Log(string text) { Debug.Log(text); }
}
