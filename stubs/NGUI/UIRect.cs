// Stand-in for NGUI's UIRect (Tasharen's NGUI add-on, which cannot be had): base of widgets and panels, with the
// game fork's capitalised anchors. Anchors are real: a side follows a point of its target's rectangle.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public enum AnchorUpdate { OnEnable, OnUpdate }

    [System.Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;

        public AnchorPoint() { }
        public AnchorPoint(float relative) { this.relative = relative; }
        public void Set(float relative, float absolute)
        {
            this.relative = relative;
            this.absolute = Mathf.FloorToInt(absolute + 0.5f);
        }
    }

    public AnchorPoint LeftAnchor = new AnchorPoint(0f);
    public AnchorPoint RightAnchor = new AnchorPoint(1f);
    public AnchorPoint BottomAnchor = new AnchorPoint(0f);
    public AnchorPoint TopAnchor = new AnchorPoint(1f);
    public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

    public abstract float alpha { get; set; }
    public Transform cachedTransform { get { return transform; } }
    public UIRect parent { get { return NGUITools.FindInParents<UIRect>(transform.parent); } }

    public void SetAnchor(Transform t)
    {
        LeftAnchor.target = RightAnchor.target = BottomAnchor.target = TopAnchor.target = t;
        LeftAnchor.Set(0f, 0f); RightAnchor.Set(1f, 0f); BottomAnchor.Set(0f, 0f); TopAnchor.Set(1f, 0f);
        UpdateAnchors();
    }

    public void UpdateAnchors()
    {
        if (LeftAnchor.target != null || RightAnchor.target != null || BottomAnchor.target != null || TopAnchor.target != null)
            OnAnchor();
    }

    /// <summary>
    /// This is empty in this stub, but abstract in NGUI, where each widget and panel places itself.
    /// UIPanel here does not override it, so a panel's anchors move nothing.
    /// </summary>
    protected virtual void OnAnchor() { }

    protected virtual void OnEnable() { if (updateAnchors == AnchorUpdate.OnEnable) UpdateAnchors(); }
    protected virtual void Update() { if (updateAnchors == AnchorUpdate.OnUpdate) UpdateAnchors(); }
}
