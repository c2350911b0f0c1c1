// Stand-in for NGUI's UIWidget (Tasharen's NGUI add-on, which cannot be had): a centred rectangle with size, depth and
// colour; state only (nothing is drawn). staticPanel is the game fork's cached panel.
using UnityEngine;

public class UIWidget : UIRect
{
    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth;
    public bool autoResizeBoxCollider;
    public UIPanel staticPanel;
    [System.NonSerialized] public bool mChanged = true;

    public Color color { get { return mColor; } set { if (mColor != value) { mColor = value; mChanged = true; } } }
    public override float alpha { get { return mColor.a; } set { Color c = mColor; c.a = value; color = c; } }
    public int width { get { return mWidth; } set { SetDimensions(value, mHeight); } }
    public int height { get { return mHeight; } set { SetDimensions(mWidth, value); } }
    public int depth { get { return mDepth; } set { if (mDepth != value) { mDepth = value; mChanged = true; } } }

    public UIPanel panel
    {
        get
        {
            if (staticPanel == null) staticPanel = NGUITools.FindInParents<UIPanel>(gameObject);
            return staticPanel;
        }
    }

    public UIPanel CreatePanel()
    {
        if (panel == null)
        {
            GameObject root = NGUITools.GetRoot(gameObject);
            staticPanel = root.GetComponent<UIPanel>();
            if (staticPanel == null) staticPanel = root.AddComponent<UIPanel>();
        }
        return staticPanel;
    }

    public void SetDirty() { mChanged = true; }

    public void SetDimensions(int w, int h)
    {
        w = Mathf.Max(w, 2); h = Mathf.Max(h, 2);
        if (w == mWidth && h == mHeight) return;
        mWidth = w; mHeight = h; mChanged = true;
        if (autoResizeBoxCollider) ResizeCollider();
    }

    public void ResizeCollider()
    {
        BoxCollider box = GetComponent<BoxCollider>();
        if (box != null) box.size = new Vector3(mWidth, mHeight, box.size.z);
    }

    /// <summary>
    /// Only the position is rounded here, while NGUI's UIWidget also sets the scale back to one,
    /// keeping its sign.
    /// </summary>
    public virtual void MakePixelPerfect()
    {
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z));
    }

    // Edges of t's rectangle (a widget's, else its position) in this widget's parent space: left, right, bottom, top.
    Vector4 Sides(Transform t)
    {
        UIWidget w = t.GetComponent<UIWidget>();
        Vector3 a = t.position, b = a;
        if (w != null) { a = t.TransformPoint(new Vector3(-w.mWidth * 0.5f, -w.mHeight * 0.5f)); b = t.TransformPoint(new Vector3(w.mWidth * 0.5f, w.mHeight * 0.5f)); }
        Transform p = transform.parent;
        if (p != null) { a = p.InverseTransformPoint(a); b = p.InverseTransformPoint(b); }
        return new Vector4(a.x, b.x, a.y, b.y);
    }

    static float Edge(AnchorPoint ap, float lo, float hi) { return Mathf.Lerp(lo, hi, ap.relative) + ap.absolute; }

    protected override void OnAnchor()
    {
        Vector3 pos = transform.localPosition;
        // The rectangle is always centred on the local position here, while NGUI's widget places
        // it by its pivot.
        float l = pos.x - mWidth * 0.5f, r = pos.x + mWidth * 0.5f, bt = pos.y - mHeight * 0.5f, tp = pos.y + mHeight * 0.5f;
        if (LeftAnchor.target != null) { Vector4 s = Sides(LeftAnchor.target); l = Edge(LeftAnchor, s.x, s.y); }
        if (RightAnchor.target != null) { Vector4 s = Sides(RightAnchor.target); r = Edge(RightAnchor, s.x, s.y); }
        if (BottomAnchor.target != null) { Vector4 s = Sides(BottomAnchor.target); bt = Edge(BottomAnchor, s.z, s.w); }
        if (TopAnchor.target != null) { Vector4 s = Sides(TopAnchor.target); tp = Edge(TopAnchor, s.z, s.w); }
        Vector3 np = new Vector3((l + r) * 0.5f, (bt + tp) * 0.5f, pos.z);
        if (np != pos) transform.localPosition = np;
        SetDimensions(Mathf.RoundToInt(r - l), Mathf.RoundToInt(tp - bt));
    }
}
