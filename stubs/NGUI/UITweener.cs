// Stand-in for NGUI's UITweener (Tasharen's NGUI add-on, which cannot be had): plays a 0..1 factor over `duration`
// seconds of game time after `delay`, shaped by method and animationCurve, once, looping or ping-ponging, forward or
// back; when a "Once" tween ends it disables itself and runs onFinished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    /// <summary>
    /// Only two shapes exist here, while NGUI's Method also has EaseIn, EaseOut, BounceIn and
    /// BounceOut.
    /// </summary>
    public enum Method { Linear, EaseInOut }
    public enum Style { Once, Loop, PingPong }
    public static UITweener current;

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
    public float delay;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    [System.NonSerialized] bool mStarted;
    [System.NonSerialized] float mStartTime;
    [System.NonSerialized] float mFactor;
    [System.NonSerialized] float mDirection = 1f;

    float amountPerDelta { get { return mDirection / Mathf.Max(duration, 0.0001f); } }

    protected virtual void Start() { Update(); }

    void Update()
    {
        if (!mStarted) { mStarted = true; mStartTime = Time.time + delay; }
        // Time is always scaled game time here, while NGUI's tweener reads unscaled time when
        // ignoreTimeScale is set, a field this stub lacks.
        if (Time.time < mStartTime) return;
        mFactor += amountPerDelta * Time.deltaTime;
        if (style == Style.Loop) { if (mFactor > 1f || mFactor < 0f) mFactor -= Mathf.Floor(mFactor); }
        else if (style == Style.PingPong)
        {
            if (mFactor > 1f) { mFactor = 2f - mFactor; mDirection = -mDirection; }
            else if (mFactor < 0f) { mFactor = -mFactor; mDirection = -mDirection; }
        }
        if (style == Style.Once && (mFactor > 1f || mFactor < 0f))
        {
            mFactor = Mathf.Clamp01(mFactor);
            Sample(mFactor, true);
            enabled = false;
            if (current != null) return;
            current = this;
            EventDelegate.Execute(onFinished);
            current = null;
        }
        else Sample(mFactor, false);
    }

    public void Sample(float factor, bool isFinished)
    {
        float val = Mathf.Clamp01(factor);
        if (method == Method.EaseInOut) val = val - Mathf.Sin(val * 2f * Mathf.PI) / (2f * Mathf.PI);
        OnUpdate(animationCurve != null ? animationCurve.Evaluate(val) : val, isFinished);
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    public void Play(bool forward)
    {
        mDirection = forward ? 1f : -1f;
        enabled = true;
        Update();
    }

    public void PlayForward() { Play(true); }
    public void PlayReverse() { Play(false); }

    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = mDirection < 0f ? 1f : 0f;
        Sample(mFactor, false);
    }

    public void Toggle()
    {
        mDirection = mFactor > 0f ? -mDirection : 1f;
        enabled = true;
    }

    public void SetOnFinished(EventDelegate.Callback del) { EventDelegate.Set(onFinished, del); }
    public void AddOnFinished(EventDelegate.Callback del) { EventDelegate.Add(onFinished, del); }

    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>();
        if (comp == null) comp = go.AddComponent<T>();
        comp.mStarted = false;
        comp.mFactor = 0f;
        comp.mDirection = 1f;
        comp.duration = duration;
        comp.style = Style.Once;
        comp.enabled = true;
        return comp;
    }
}
