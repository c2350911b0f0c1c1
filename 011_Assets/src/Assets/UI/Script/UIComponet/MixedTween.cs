/*
 * Moves, scales and fades a UI object over time on top of BasicTween. Each Play variant stores its
 * targets, calls Init to compute start values and place the object at its starting pose, and then
 * sets m_PlayTween. While m_PlayTween is set, Update uses m_TrueTime to drive position, scale and
 * alpha within their own time windows. Position follows a curve, a gravity arc or a straight line,
 * in local space or in world space. Extra offsets from AddOffsetFix, SetOffsetFix and
 * SetFastTweenParam are added on top of the local-space position.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class MixedTween : BasicTween
{
    [SerializeField]
    public EAnimStyle AnimStyle;

    public MixStruct MixData;
    
    /// <summary>
    /// Snapshots the inspector settings into MixData; the curves are stored as their keyframe
    /// arrays rather than as curve objects.
    /// </summary>
    void CopyDataToStruct()
    {
        this.MixData.BeginPos = base.BeginPos;
        this.MixData.BeginScale = base.BeginScale;
        this.MixData.EndPos = base.EndPos;
        this.MixData.EndScale = base.EndScale;
        this.MixData.IgnoreTime = base.IgnoreTime;
        this.MixData.PlayTween = m_PlayTween;
        this.MixData.PosAnimTween = base.PosAnimTween.keys;
        this.MixData.PosDuration = base.PosDuration;
        this.MixData.PosStartDelay = base.PosStartDelay;
        this.MixData.ScaleAnimTween = base.ScaleAnimTween.keys;
        this.MixData.ScaleDuration = base.ScaleDuration;
        this.MixData.ScaleStartDelay = base.ScaleStartDelay;
        this.MixData.UsePosCurve = base.UsePosCurve;
        this.MixData.UseScaleCurve = base.UseScaleCurve;
        this.MixData.UseTweenPos = base.UseTweenPos;
        this.MixData.UseTweenScale = base.UseTweenScale;
        this.MixData.BeginAlphaDuration = this.BeginAlphaDuration;
        this.MixData.EndAlphaDuration = this.EndAlphaDuration;
    }
    protected override void Awake()
    {
        this.CopyDataToStruct();
        base.Awake();
        // m_Widget, the object's own UIRect, is what the fades write alpha to; when there is none,
        // fading is skipped.
        this.m_WidgetArr = this.GetComponentsInChildren<UIRect>();
        this.m_Widget = this.GetComponent<UIRect>();
    }

    protected override void Start()
    {
        // Only a tween already flagged to play, for example through serialized data, is
        // initialised at start.
        if (m_PlayTween)
        {
            Init();
        }
    }

    void OnEnable()
    {
        
    }

    public float BeginAlphaDuration;

    public float EndAlphaDuration;

    /// <summary>
    /// Launch settings for the gravity mode: Angle is in degrees, V is the starting speed, g
    /// reduces vertical speed each second and m reduces horizontal speed each second.
    /// </summary>
    [HideInInspector]
    public float Angle = 45f;
    [HideInInspector]
    public float V = 50f;
    [HideInInspector]
    public float g = 10f;
    [HideInInspector]
    public float m = 1f;

    /// <summary>
    /// 设置透明度
    /// </summary>
    private void UpdateAlpha(float alpha)
    {
        // Clamped to the range 0..1, so fade formulas that overshoot after the end of a tween
        // still give a valid alpha.
        if (alpha > 1)
        {
            alpha = 1f;
        }
        if (alpha < 0)
        {
            alpha = 0f;
        }
        if (this.m_Widget == null)
        {
            return;
        }
        m_Widget.alpha = alpha;
    }
    protected override void Update()
    {
         
        if (!m_PlayTween)
        {
            return;
        }
        base.Update();

        if (base.UseTweenPos)
        {
            // Position updates only inside the window after PosStartDelay; for example, begin time
            // 0.2, duration 1 and m_TrueTime 0.7 give a percent of 0.5.
            if (m_TrueTime > m_PosBeginTime && m_TrueTime <= m_PosBeginTime + PosDuration)
            {
                m_PosTimePercent = (m_TrueTime - m_PosBeginTime) / PosDuration;
                if (m_PosTimePercent < 0)
                {
                    m_PosTimePercent = 0f;
                }
                else if (m_PosTimePercent > 1f)
                {
                    m_PosTimePercent = 1f;
                }
                // m_UpdatePosition, set by the PlayWithDestination variants, selects world-space
                // movement over local-space movement.
                if (m_UpdatePosition)
                {
                    UpdatePos();
                }
                else
                {
                    UpdateLocalPostion();
                }
            }
        }
        if (base.UseTweenScale)
        {
            // The window runs 0.0333 s past ScaleDuration, so a frame landing just after the end
            // still gets a percent clamped to 1 and the final scale.
            if (base.m_TrueTime > m_ScaleBeginTime && base.m_TrueTime <= m_ScaleBeginTime + ScaleDuration + 0.0333f)
            {
                UpdateScale();
            }
        }
        
        if (m_Widget != null)
        {
            if (BeginAlphaDuration > 0)
            {
                // Fade-in from m_BeginTime; for example, with a duration of 0.5, 0.25 s in gives
                // alpha 0.5, and alpha stays 1 once the duration has passed.
                if (m_TrueTime - m_BeginTime <= BeginAlphaDuration)
                {
                    float alpha = (m_TrueTime - m_BeginTime) / BeginAlphaDuration;
                    UpdateAlpha(alpha);
                }
                else
                {
                    UpdateAlpha(1f);
                }
            }
            // Fade-out over the last EndAlphaDuration before m_MaxEndTime; it runs after the
            // fade-in, so it wins when the two overlap. For example, with an end of 2, a duration
            // of 0.5 and a time of 1.75, alpha is 0.5.
            if (EndAlphaDuration > 0 && m_MaxEndTime - m_TrueTime <= EndAlphaDuration)
            {
                float alpha = (m_MaxEndTime - m_TrueTime)/ EndAlphaDuration;
                UpdateAlpha(alpha);
            }
        }
    }

    public override void Reset()
    {
        base.Reset();
        // Init puts the object back at its starting position, scale and alpha before playback is
        // stopped.
        Init();
        m_PlayTween = false;
    }




    public void Init()
    {
        // InitEveryValue must run first, because the later steps read the source position and
        // scale that it sets.
        InitEveryValue();
        InitRelativePos();
        InitGravityParm();
        InitLocalScale();
        InitAlpha();
    }

    void InitEveryValue()
    {
        // Every window is measured from this moment.
        m_BeginTime = m_TrueTime;
        if (base.UseTweenPos)
        {
            m_PosBeginTime = m_BeginTime + base.m_PosStartDelay;
            m_PosTimePercent = (m_TrueTime - m_PosBeginTime) / PosDuration;
            // Reverse swaps source and destination, so the same settings can play backwards.
            m_SrcPos = m_Reverse ? EndPos : BeginPos;
            m_DesPos = m_Reverse ? BeginPos : EndPos;
            m_PosDist = m_DesPos - m_SrcPos;
            if (UsePosCurve)
            {
                m_RelativePos = m_SrcPos + PosAnimTween.Evaluate(m_PosTimePercent) * m_PosDist;
            }
            else if (UseGravity)
            {
                an -= m_TrueDeltaTime * m;
                if (an < 0)
                {
                    an = 0;
                }
                ao -= m_TrueDeltaTime * g;
                m_RelativePos.x += an * m_TrueDeltaTime;
                m_RelativePos.y += ao * m_TrueDeltaTime;
            }
            else
            {
                m_RelativePos = m_PosDist * m_PosTimePercent+ m_SrcPos;
            }
        }
        if (base.UseTweenScale)
        {
            m_ScaleBeginTime = m_BeginTime + base.m_ScaleStartDelay;
            m_ScaleTimePercent = (m_TrueTime - m_ScaleBeginTime) / ScaleDuration;
            m_SrcScale = m_Reverse ? EndScale : BeginScale;
            m_DesScale = m_Reverse ? BeginScale : EndScale;
            m_ScaleDist = m_DesScale - m_SrcScale;
        }
        float posEndTime = base.UseTweenPos ? (base.PosDuration + base.m_PosStartDelay) : 0;
        float scaleEndTime = base.UseTweenScale ? (base.ScaleDuration + base.m_ScaleStartDelay) : 0;
        // The tween ends when the longer of the position span and the scale span ends; for
        // example, duration 1 plus delay 0.2 against 0.5 plus 0 gives 1.2.
        float maxTime = posEndTime > scaleEndTime ? posEndTime : scaleEndTime;
        m_MaxEndTime = m_BeginTime + maxTime;
        // A callback delay of zero falls back to the full tween length.
        m_callbackDelay = m_callbackDelay == 0 ? maxTime : m_callbackDelay;
        m_OffsetFix = Vector3.zero;
        firstUpdate = true;
    }
    void InitRelativePos()
    {
        if (base.UseTweenPos)
        {
            // Only local-space mode needs placing here; in world-space mode, UpdatePos sets the
            // absolute position each frame.
            if (!m_UpdatePosition)
            {
                if (m_Target != null)
                {
                    m_CacheTransform.position = this.UILocalPos;
				}
				else
				{
					m_CacheTransform.localPosition = m_BaseTargetPos;
				}
				// The source offset is added on top of the base point, which is the target-derived
				// UILocalPos or m_BaseTargetPos.
				m_CacheTransform.localPosition += m_SrcPos;
            }
        }
    }

    void InitLocalScale()
    {
        if (base.UseTweenScale)
        {
            m_CacheTransform.localScale = m_SrcScale;
        }
    }
    void InitGravityParm()
    {
        if (UseGravity)
        {
            // Splits V into a horizontal part an and a vertical part ao; for example, 45 degrees
            // and V 50 give about 35.36 each.
            radian = Angle * Mathf.PI / 180;
            an = V * Mathf.Cos(radian);
            ao = V * Mathf.Sin(radian);
        }
    }

    void InitAlpha()
    {
        // With a fade-in, the object starts fully transparent.
        if (m_Widget != null && BeginAlphaDuration > 0)
        {
            UpdateAlpha(0);
        }
    }

    public override void PlayWithDestination2(Vector3 from, Vector3 target, Action callback = null)
    {
        base.PlayWithDestination2(from, target, callback);
        BeginPos = from;
        EndPos = target;
        m_EndCallback = callback;
        // In this mode BeginPos and EndPos are world positions, written directly by UpdatePos.
        m_UpdatePosition = true;//是否用世界坐标下的位置来做skilltween
		Init();
		m_PlayTween = true;
	}
	public override void PlayWithDestination(Transform from = null, Transform target = null, Action callback = null)
	{
        base.PlayWithDestination(target, null, null);
        // Both transforms are read here, so both must be given.
        BeginPos = from.position;
        EndPos = target.position;
        m_EndCallback = callback;
        m_UpdatePosition = true;//是否用世界坐标下的位置来做skilltween
        Init();
		m_PlayTween = true;
	}

	public override void PlayFix(Vector3 offset, bool reverse = false, Transform target = null, Action callback = null)
	{
		// A second call while playing is ignored and only logged.
		if (m_PlayTween)
		{
			Debug.Log("---------don't play twice,please contact jsmith");
			return;
		}
        m_Target = target;
        m_Offset = offset;
        m_Reverse = reverse;
        m_EndCallback = callback;
        m_Fix = true;
        
        if (m_Target == null)
        {
            m_BaseTargetPos = m_Offset;
        }
        else
        {
            // The offset is rotated by the target's local rotation, converted with
            // UITool.ConvertPosition and flattened to z 0. The object is moved there so that its
            // resulting localPosition can be kept as the base point.
            Vector3 temp = m_Target.position + m_Target.localRotation * m_Offset;
            temp = UITool.ConvertPosition(temp);
            temp.z = 0;
            m_CacheTransform.position = temp;
            m_BaseTargetPos = m_CacheTransform.localPosition;

            m_FixTargetPos = m_Target.position;
            m_FixLocalRot = m_Target.localRotation;
        }
        Init();
        m_PlayTween = true;
	}
	public override void Play(Vector3 offset, bool reverse = false,Transform target = null,Action callback = null)
	{
		base.Play(offset, reverse, target, callback);
        Init();
        m_PlayTween = true;
	}

    public override void PlayScale(Action callback = null, float callbackDelay = 0, float delay = 0)
    {
        m_EndCallback = callback;
        m_callbackDelay = callbackDelay;

        if (this.UseTweenPos)
        {
            // The extra delay is added on top of the configured start delays, and it shifts both
            // the position window and the scale window.
            m_PosStartDelay = this.PosStartDelay + delay;
        }
        if (this.UseTweenScale)
        {
            m_ScaleStartDelay = this.ScaleStartDelay + delay;
        }
        Init();
        m_PlayTween = true;
    }
	public override void AddOffsetFix(Vector3 offset)
	{
		// The offsets add up and are applied on the next local-space position update.
		m_OffsetFix += offset;
	}

	public override void SetOffsetFix(Vector3 offset)
	{
		m_OffsetFix = offset;
		// Unlike AddOffsetFix, this repositions the object at once, using the same placement rules
		// as UpdateLocalPostion.
		if (m_PlayTween)
		{
			if (m_Fix)
			{
				if (m_Target != null)
				{
					m_CacheTransform.position = this.UIRealTimePos;
					m_CacheTransform.localPosition += m_RelativePos + m_OffsetFix;
				}
				else
				{
					m_CacheTransform.localPosition = m_BaseTargetPos + m_RelativePos + m_OffsetFix;
				}
			}
			else
			{
				if (m_Target != null)
				{
					m_CacheTransform.position = this.UILocalPos;
					m_CacheTransform.localPosition += m_RelativePos + m_OffsetFix;
				}
				else
				{
					m_CacheTransform.localPosition = m_RelativePos + m_OffsetFix;
				}
			}
		}
	}
    //fast tween
    Vector3 FastTweenDist = Vector3.zero;
    Vector3 FastTweenV = Vector3.zero;
    float FastTweenTimeTemp = 0;
    public override void SetFastTweenParam(Vector3 dist, float time = 0)
    {
        // Calls add up. A total time of zero or less applies the whole distance at once; otherwise
        // the distance is spread at a constant velocity, for example (10,0,0) over 0.5 s gives
        // (20,0,0) per second.
        FastTweenTimeTemp += time;
        FastTweenDist += dist;
        if (FastTweenTimeTemp <= 0)
        {
            m_OffsetFix += FastTweenDist;
            FastTweenDist = Vector3.zero;
            FastTweenTimeTemp = 0;
            return;
        }
        FastTweenV = FastTweenDist / FastTweenTimeTemp;
        m_FastTween = true;
    }
	[ContextMenu("Execute")]
	public void Execute()
	{
		Init();
		m_PlayTween = true;
	}



	void UpdateLocalPostion()
	{
		if (UsePosCurve)
		{
            // Here the curve result includes m_SrcPos, because the position is relative to the
            // base point and not to the source.
            m_RelativePos = m_SrcPos + PosAnimTween.Evaluate(m_PosTimePercent) * m_PosDist;
		}
		else if (UseGravity)
		{
			// The gravity arc is integrated per frame. For example, with an and ao both 35.36 and
			// dt 0.1, an becomes 35.26 and ao 34.36, and x grows by about 3.53; horizontal speed
			// never drops below zero.
			an -= m_TrueDeltaTime * m;
			if (an < 0)
			{
				an = 0;
			}
			ao -= m_TrueDeltaTime * g;
			m_RelativePos.x += an * m_TrueDeltaTime;
			m_RelativePos.y += ao * m_TrueDeltaTime;
		}
		else
		{
            m_RelativePos = m_PosDist * m_PosTimePercent + m_SrcPos;
        }
        if (m_FastTween)
        {
            // In the last frame only the time still left is applied, so the total moved equals the
            // requested distance; for example, 0.05 s left with dt 0.1 adds V×0.05.
            if (m_TrueDeltaTime > FastTweenTimeTemp)
            {
                m_OffsetFix += FastTweenV * FastTweenTimeTemp;
            }
            else
            {
                m_OffsetFix += FastTweenV * m_TrueDeltaTime;
            }
            FastTweenTimeTemp -= m_TrueDeltaTime;
            if (FastTweenTimeTemp < 0)
            {
                m_FastTween = false;
                FastTweenTimeTemp = 0;
                FastTweenV = Vector3.zero;
                FastTweenDist = Vector3.zero;
            }
        }
        // A tween started by PlayFix is positioned against UIRealTimePos or the stored base point.
        // Otherwise it uses UILocalPos, or the absolute relative position when no target is set.
        if (m_Fix)
		{
			if (m_Target != null)
			{
				m_CacheTransform.position = this.UIRealTimePos;
				m_CacheTransform.localPosition += m_RelativePos + m_OffsetFix;
			}
			else
			{
				m_CacheTransform.localPosition = m_BaseTargetPos + m_RelativePos + m_OffsetFix;
			}
		}
		else
		{
			if (m_Target != null)
			{
				m_CacheTransform.position = this.UILocalPos;
                m_CacheTransform.localPosition += m_RelativePos + m_OffsetFix;
            }
			else
			{
				m_CacheTransform.localPosition = m_RelativePos + m_OffsetFix;
			}
		}
	}
	void UpdatePos()
	{
		if (UsePosCurve)
		{
			// In world-space mode, m_RelativePos is only the displacement from the source; offset
			// fixes are not applied.
			m_RelativePos = PosAnimTween.Evaluate(m_PosTimePercent) * m_PosDist;
		}
		else
		{
            m_RelativePos = m_PosDist * m_PosTimePercent;
        }
        m_CacheTransform.position = m_SrcPos + m_RelativePos;
	}

	void UpdateScale()
	{
        // The percent is recomputed and clamped here, so a frame inside the extra 0.0333 s lands
        // exactly on the end scale.
        this.m_ScaleTimePercent = (m_TrueTime - this.m_ScaleBeginTime) / this.ScaleDuration;
		if (m_ScaleTimePercent < 0)
		{
			m_ScaleTimePercent = 0;
		}
		else if (m_ScaleTimePercent > 1)
		{
			m_ScaleTimePercent = 1f;
		}
		
		if (UseScaleCurve)
		{
            // The curve value scales the distance; a linear example with source (1,1,1),
            // destination (2,2,2) and percent 0.25 gives (1.25,1.25,1.25).
            m_CacheTransform.localScale = m_SrcScale + m_ScaleDist * ScaleAnimTween.Evaluate(m_ScaleTimePercent);
        }
        else
        {
            m_CacheTransform.localScale = m_ScaleDist * m_ScaleTimePercent + m_SrcScale;
        }
    }
}
