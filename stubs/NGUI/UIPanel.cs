// Stand-in for NGUI's UIPanel and the draw-call statics of the game's NGUI fork (Tasharen's NGUI add-on, which cannot be
// had): depth, alpha and clip region as state; a rebuild marks the panel's widgets as drawn. Nothing is drawn.
using UnityEngine;

public class UIPanel : UIRect
{
    [SerializeField] int mDepth;
    [SerializeField] float mAlpha = 1f;
    [SerializeField] Vector4 mClipRange;
    public Vector2 clipOffset;
    public UIRect mStaticUIRectParent;

    public int depth { get { return mDepth; } set { mDepth = value; } }
    public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
    public Vector4 baseClipRegion { get { return mClipRange; } set { mClipRange = value; } }

    // the clip region's corners in world space: bottom left, top left, top right, bottom right
    public Vector3[] worldCorners
    {
        get
        {
            float x = mClipRange.x + clipOffset.x, y = mClipRange.y + clipOffset.y, w = mClipRange.z * 0.5f, h = mClipRange.w * 0.5f;
            Transform t = transform;
            return new[] { t.TransformPoint(new Vector3(x - w, y - h)), t.TransformPoint(new Vector3(x - w, y + h)), t.TransformPoint(new Vector3(x + w, y + h)), t.TransformPoint(new Vector3(x + w, y - h)) };
        }
    }

    public void RebuildAllDrawCalls()
    {
        foreach (UIWidget w in GetComponentsInChildren<UIWidget>(true))
            if (w.panel == this) w.mChanged = false;
    }
}

public static class UIDrawCall
{
    public static bool mReuseDynamicMat;
    public static int mTrimThreshold, mTrimSizeRate, mBufferSizeForFill;
}

public static class UIGeometry
{
    public static bool mUseBatchFill;
}
