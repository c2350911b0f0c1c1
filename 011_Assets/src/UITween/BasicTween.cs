/*
 * Holds the shared timing and end-pose logic for UI tweens that move and scale a transform; the
 * play variants that are empty here are left for subclasses. Play records the follow target,
 * offset, direction and end callback, but Update does nothing until m_PlayTween is true. On the
 * first playing frame, Update turns the delays and durations into start and end times. Once the
 * later end time has passed, TweenToEnd snaps the transform to its final pose and the stored
 * callback fires once. TweenToEnd clears the playing and positioning flags, so every new play must
 * set them again.
 */
using UnityEngine;
using System;

public abstract class BasicTween : MonoBehaviour
{
    protected const float m_FastV           = 400f;
    protected const float m_FastTweenTime   = 0.1f;

    /// <summary>
    /// When true, every time read goes through RealTime instead of Time, via m_TrueTime and
    /// m_TrueDeltaTime.
    /// </summary>
    [HideInInspector] public bool IgnoreTime = false;
    [HideInInspector] public bool UseTweenPos = false;          //位置
    [HideInInspector] public bool UseTweenScale = false;        //缩放
    [HideInInspector] public bool UseTweenAlpha = false;        //透明度
    [HideInInspector] public float PosDuration;                 //位置动画时间
    [HideInInspector] public float ScaleDuration;               //缩放动画时间
    [HideInInspector] public float PosStartDelay;               //延时
    [HideInInspector] public float ScaleStartDelay;             //延时
    [HideInInspector] public float AlphaStartDelay;             //延时
    [HideInInspector] public AnimationCurve PosAnimTween = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f),
                                                                              new Keyframe(1f, 1f, 1f, 0f));        //位置动画曲线
    [HideInInspector] public AnimationCurve ScaleAnimTween = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f),
                                                                              new Keyframe(1f, 1f, 1f, 0f));        //缩放动画曲线
    [HideInInspector] public AnimationCurve AlphaAnimTween = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f),
                                                                              new Keyframe(1f, 1f, 1f, 0f));        //透明度动画曲线
    [HideInInspector] public Vector3 BeginPos = Vector3.zero;                   //动画开始位置
    [HideInInspector] public Vector3 EndPos = Vector3.zero;                     //动画结束位置
    [HideInInspector] public Vector3 BeginScale = Vector3.one;                  //动画开始缩放系数
    [HideInInspector] public Vector3 EndScale = Vector3.one;                    //动画结束缩放系数
    [HideInInspector] public float BeginAlpha = 1f;                             //动画开始透明度
    [HideInInspector] public float EndAlpha = 1f;                               //动画结束透明度
    [HideInInspector] public bool m_PlayTween = false;                          //表示是否播放动画
    [HideInInspector] public bool UsePosCurve = false;                          //是否用自定义位置曲线
    [HideInInspector] public bool UseScaleCurve = false;                        //是否用自定义缩放曲线
    [HideInInspector] public bool UseAlphaCurve = false;                        //是否用自定义透明度曲线
    [HideInInspector] public bool UseGravity = false;                           //是否用自定义重力         

    protected bool              m_Reverse = false;              //从结束位置拉出时用到
    protected float             m_BeginTime = 0f;               //动画开始时间
    protected Transform         m_Target = null;                //跟随注点
    protected Action            m_EndCallback;                  //动画结束回调
    protected Vector3           m_RelativePos;                  //RelativePosition时候用到的参数
    protected Vector3           m_Offset;                       //相对与m_Target的偏差
    protected float             m_callbackDelay;                //回调延时
    /// <summary>
    /// Update ends the tween at this time: the later of the position and scale end times. It stays
    /// zero when neither tween is enabled, which ends the tween on the first playing frame.
    /// </summary>
    protected float             m_MaxEndTime = 0f;
    protected float             m_PosStartDelay = 0f;
    protected float             m_ScaleStartDelay = 0f;
    
    protected bool              m_IsDirty = false;
    protected float             an;
    protected float             ao;
    protected float             radian;
    protected float             m_PosTimePercent;               //当前位置时间的百分比
    protected float             m_ScaleTimePercent;             //当前缩放时间的百分比
    protected float             m_PosBeginTime;                 //位置开始时间
    protected float             m_ScaleBeginTime;               //缩放开始时间

    //================= For UI
        protected UIRect[]      m_WidgetArr;                    //所有子UI组件
        protected UIRect        m_Widget;                       //当前节点的UI组件,为null表示没有
        protected bool          m_FastTween = false;
        protected bool          m_UpdatePosition = false;       //在LateUpdate()里面实时刷新相对位置    
        protected bool          m_Fix = false;                  //固定位置--播放动画时更新一次相对位置
        protected Transform     m_CacheTransform = null;        //缓存的Transform
        
    virtual public void PlayWithDestination2(Vector3 from, Vector3 target, Action callback = null)
    {
    }

    /// <summary>
    /// 跟随源,跟随移动点
    /// </summary>
    virtual public void PlayWithDestination(Transform from = null, Transform target = null, Action callback = null)
    {
    }

    virtual public void PlayFix(Vector3 offset, bool reverse = false, Transform target = null, Action callback = null)
    { 
    }

    virtual public void Play(Vector3 offset, bool reverse = false, Transform target = null, Action callback = null)
    {
        m_Target = target;
        m_Offset = offset;
        m_Reverse = reverse;
        m_EndCallback = callback;
        // Takes the target's world position at play time, or zero with no target; TweenToEnd adds
        // it only in the m_Fix branch.
        m_BaseTargetPos = m_Target == null ? Vector3.zero : m_Target.position;

    }

    virtual public void PlayScale(Action callback = null, float callbackDelay = 0f, float delay = 0f)
    { 
    }

    virtual public void AddOffsetFix(Vector3 offset)
    { 
        
    }
    /// <summary>
    /// 设置动画绝对偏移量,针对动画过程中切换父节点,绝对位置不变,造成UI闪烁
    /// </summary>
    virtual public void SetOffsetFix(Vector3 offset)
    {

    }

    #region FastTween

    /// <summary>
    /// 循环环动画专用,用于特殊坐标的带动画线性移动
    /// 在调用带动画的坐标变换函数后,立刻调用本函数
    /// </summary>
    virtual public void SetFastTweenParam(Vector3 dist, float time = 0f)
    { 
    }

    /// <summary>
    /// This is the clock that every begin and end time in the class is measured against, so mixing
    /// it with the other clock would shift the timing.
    /// </summary>
    public float m_TrueTime
    {
        get
        {
            return IgnoreTime ? RealTime.time : Time.time;
        }
    }

    public float m_TrueDeltaTime
    {
        get
        {
            return IgnoreTime ? RealTime.deltaTime : Time.deltaTime;
        }
    }
    #endregion

    /// <summary>
    /// Only stops Update from advancing: no end pose is applied, and a pending callback stays
    /// stored.
    /// </summary>
    virtual public void Stop()
    {
        m_PlayTween = false;
    }

    virtual public void Reset()
    { 
    }

    #region virtual function

    virtual protected void Awake()
    {
        // Cached because TweenToEnd writes through m_CacheTransform; it stays null until Awake has
        // run.
        m_CacheTransform = transform;
    }

    
    virtual protected void Start()
    {

    }

    /// <summary>
    /// Makes Update compute the timing on the first playing frame rather than when Play is called.
    /// </summary>
    protected bool firstUpdate = true;
    virtual protected void Update()
    {
        if (!m_PlayTween)
            return;

        // Begin times count from this frame. For example, at time 3 with PosStartDelay 0.2 and
        // PosDuration 0.5, position begins at 3.2 and ends at 3.7.
        if (firstUpdate)
        {
            float pEndTime = 0f;
            float sEndTime = 0f;
            if (UseTweenPos)
            {
                m_PosBeginTime = m_TrueTime + PosStartDelay;
                pEndTime = m_PosBeginTime + PosDuration;
            }
            if (UseTweenScale)
            {
                m_ScaleBeginTime = m_TrueTime + ScaleStartDelay;
                sEndTime = m_ScaleBeginTime + ScaleDuration;
            }
            // The later end wins: a position end of 3.7 and a scale end of 4.0 give 4.0, so both
            // tweens finish before the snap.
            m_MaxEndTime = pEndTime > sEndTime ? pEndTime : sEndTime;

            firstUpdate = false;
        }

        // The test is strict, so the snap happens on the first frame strictly after the end time.
        if (m_TrueTime > m_MaxEndTime)
        {
            TweenToEnd();
            if (m_EndCallback != null)
            {
                // The field is cleared before the call, so the callback runs at most once, and a
                // callback that stores a new one is not wiped afterwards.
                Action tmp = m_EndCallback;
                m_EndCallback = null;
                tmp();
            }
        }
    }

    protected Vector3 m_BaseTargetPos = Vector3.zero;
    /// <summary>
    /// This position and m_FixLocalRot are a stored snapshot of the target, which UIRealTimePos
    /// reads instead of the live transform.
    /// </summary>
    protected Vector3 m_FixTargetPos = Vector3.zero;
    protected Quaternion m_FixLocalRot = Quaternion.identity;
    protected Vector3           m_SrcPos = Vector3.zero;                       
    protected Vector3           m_DesPos = Vector3.zero;

    protected Vector3 m_SrcScale = Vector3.zero;                       
    protected Vector3 m_DesScale = Vector3.zero; 
    protected Vector3 m_PosDist = Vector3.zero;
    protected Vector3 m_ScaleDist = Vector3.zero;
    protected Vector3 m_ScaleRate = Vector3.zero;                       

    protected Vector3 m_PosRate = Vector3.zero;
    protected Vector3 m_OffsetFix = Vector3.zero;

    /// <summary>
    /// Needs m_Target set. It rotates m_Offset by the target's local rotation, adds the result to
    /// the target's world position, passes that through UITool.ConvertPosition and flattens z to 0.
    /// </summary>
    protected Vector3 UILocalPos
    {
        get
        {
            Vector3 result = UITool.ConvertPosition(m_Target.position + (m_Target.localRotation * m_Offset));
            result.z = 0F;
            return result;
        }
    }

    /// <summary>
    /// Works like UILocalPos but uses the stored snapshot, so it does not read m_Target.
    /// </summary>
    protected Vector3 UIRealTimePos
    {
        get
        {
            Vector3 result = UITool.ConvertPosition(m_FixTargetPos + (m_FixLocalRot * m_Offset));
            result.z = 0F;
            return result;
        }
    }
    #endregion

    #region Tween To End and Refix EndTime
    /// <summary>
    /// Applies the final scale and position, then clears the play state. Update calls it at the end
    /// time, and it can also be called directly to jump to the end.
    /// </summary>
    public void TweenToEnd()
    {
        if (UseTweenScale)
        {
            if (UseScaleCurve)
            {
                // With a custom curve, the final scale is the curve's value at 1 times the
                // distance, so a curve that does not end at 1 stops short of or past m_DesScale.
                Vector3 pos = m_SrcScale + m_ScaleDist * ScaleAnimTween.Evaluate(1f);
                // On a UIPanel, each scale component is cut to two decimals toward zero, e.g.
                // 0.987 becomes 98.7, then 98, then 0.98.
                if (m_CacheTransform.GetComponent<UIPanel>() != null)
                {
                    pos.x = (int)(pos.x * 100f);
                    pos.y = (int)(pos.y * 100f);
                    pos.z = (int)(pos.z * 100f);
                    pos.x = pos.x / 100f;
                    pos.y = pos.y / 100f;
                    pos.z = pos.z / 100f;
                }
                m_CacheTransform.localScale = pos;
            }
            else
            m_CacheTransform.localScale = m_DesScale;
        }

        if (UseTweenPos)
        {
            Vector3 pos = Vector3.zero;
            if (UsePosCurve)
            {
                // As with scale, a curve ending at a value other than 1 moves the end position
                // away from m_DesPos.
                pos = m_SrcPos + (m_PosDist * PosAnimTween.Evaluate(1f));
                // Casting to int drops the fraction toward zero, e.g. 12.7 becomes 12 and -3.4
                // becomes -3, so the final position lands on whole units.
                pos.x = (int)pos.x;
                pos.y = (int)pos.y;
                pos.z = (int)pos.z;
            }
            else
            {
                pos = m_DesPos;
                pos.x = (int)pos.x;
                pos.y = (int)pos.y;
                pos.z = (int)pos.z;
            }

            // Fixed mode: with a target, the world position comes from the stored snapshot and pos
            // plus m_OffsetFix is then added locally; without a target, it is placed at the base
            // snapshot plus pos and the offset fix.
            if (m_Fix)
            {
                m_CacheTransform.localPosition = m_BaseTargetPos + pos + m_OffsetFix;
                if (m_Target != null)
                {
                    m_CacheTransform.position = UIRealTimePos;
                    m_CacheTransform.localPosition = m_CacheTransform.localPosition + pos + m_OffsetFix;
                }
                else
                    m_CacheTransform.localPosition = m_BaseTargetPos + pos + m_OffsetFix;
            }
            else if (m_Target != null)
            {
                // Setting the world position first and then adding locally puts the final pose
                // relative to where the target is now.
                m_CacheTransform.position = UILocalPos;
                m_CacheTransform.localPosition += (pos + m_OffsetFix);
            }
            else
            {
                // With no target, pos plus m_OffsetFix is used directly as the local position.
                m_CacheTransform.localPosition = pos + m_OffsetFix;
            }
        }

        // The flags and the offset fix are reset here, so the next tween starts from a clean state
        // and does not carry over fixed or follow behaviour.
        m_PlayTween = false;
        m_OffsetFix = Vector3.zero;
        m_FastTween = false;

        m_UpdatePosition = false;
        m_Fix = false;
    }

    /// <summary>
    /// Restarts the countdown from now with the same math as the first Update; for example, calling
    /// it at time 5 with a 0.5 duration and no delay moves the end to 5.5.
    /// </summary>
    public void RefixEndTime()
    {
        float pEndTime = 0f;
        float sEndTime = 0f;
        if (UseTweenPos)
        {
            m_PosBeginTime = m_TrueTime + PosStartDelay;
            pEndTime = m_PosBeginTime + PosDuration;
        }
        if (UseTweenScale)
        {
            m_ScaleBeginTime = m_TrueTime + ScaleStartDelay;
            sEndTime = m_ScaleBeginTime + ScaleDuration;
        }
        m_MaxEndTime = pEndTime > sEndTime ? pEndTime : sEndTime;
    }
    #endregion
}
