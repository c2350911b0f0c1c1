/*
 * Serializable animation settings grouped by EAnimStyle. Each StyleItem keeps lists of settings
 * for the rolling number, alpha tween, scale tween and mixed position/scale animations. Curves are
 * stored as raw Keyframe arrays, and tween modes as UITweener.Style. AnimationCurveStore holds the
 * StyleItem list as a component field and finds a style by scanning that list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public enum EAnimStyle
{
    ResNum,
    TweenShow,
    TweenHide,
}

[Serializable]
public class DDEStruct
{
    public float NumScale = 1f;
    public float RefreshTime = 0.05f;
    public Keyframe[] Animation;
}

[Serializable]
public class TweenAlphaStruct
{
    public float From, To, Duration;
    public Keyframe[] AnimKeyFrames;
    public UITweener.Style Style;
}

[Serializable]
public class TweenScaleStruct
{
    public Vector3 From, To;
    public float Duration;
    public Keyframe[] AnimKeyFrames;
    public UITweener.Style Style;
}

[Serializable]
public class MixStruct
{
    public Vector3 BeginPos, EndPos, BeginScale, EndScale;
    public bool IgnoreTime, PlayTween, UsePosCurve, UseScaleCurve, UseTweenPos, UseTweenScale;
    public Keyframe[] PosAnimTween, ScaleAnimTween;
    public float PosDuration, PosStartDelay, ScaleDuration, ScaleStartDelay, BeginAlphaDuration, EndAlphaDuration;
}

// The animation settings of one style (the first entry of each list is used).
[Serializable]
public class StyleItem
{
    public EAnimStyle style;
    public List<DDEStruct> dynamics = new List<DDEStruct>();
    public List<TweenAlphaStruct> tweenAlphas = new List<TweenAlphaStruct>();
    public List<TweenScaleStruct> tweenScales = new List<TweenScaleStruct>();
    public List<MixStruct> mixs = new List<MixStruct>();
}

// The UI animation styles, authored on the scene node "anim_style_node".
public class AnimationCurveStore : MonoBehaviour
{
    public List<StyleItem> styles = new List<StyleItem>();

    /// <summary>
    /// Returns the first item whose style matches, so later duplicates of a style are never
    /// reached; it returns null when no item has the style, and callers must handle that.
    /// </summary>
    public StyleItem GetStyleByEnum(EAnimStyle style)
    {
        for (int i = 0; i < styles.Count; ++i)
        {
            if (styles[i].style == style) return styles[i];
        }
        return null;
    }
}
