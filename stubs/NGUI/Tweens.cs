// Stand-in for NGUI's TweenScale, TweenAlpha and TweenPosition (Tasharen's NGUI add-on, which cannot be had): each
// moves one value from `from` to `to` as its UITweener plays.
using UnityEngine;

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

    protected override void OnUpdate(float f, bool isFinished) { value = from * (1f - f) + to * f; }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale comp = Begin<TweenScale>(go, duration);
        comp.from = comp.value;
        comp.to = scale;
        if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
        return comp;
    }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;
    [System.NonSerialized] UIRect mRect;

    public float value
    {
        get { return Rect != null ? Rect.alpha : 1f; }
        set { if (Rect != null) Rect.alpha = value; }
    }

    /// <summary>
    /// Only a UIRect on this object or one of its children is faded here. NGUI's TweenAlpha also
    /// fades a SpriteRenderer or the renderer's material. Without a UIRect, this stub reads 1 and
    /// writes nothing.
    /// </summary>
    UIRect Rect { get { if (mRect == null) { mRect = GetComponent<UIRect>(); if (mRect == null) mRect = GetComponentInChildren<UIRect>(); } return mRect; } }

    protected override void OnUpdate(float f, bool isFinished) { value = Mathf.Lerp(from, to, f); }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

    protected override void OnUpdate(float f, bool isFinished) { value = from * (1f - f) + to * f; }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        TweenPosition comp = Begin<TweenPosition>(go, duration);
        comp.from = comp.value;
        comp.to = pos;
        if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
        return comp;
    }
}
