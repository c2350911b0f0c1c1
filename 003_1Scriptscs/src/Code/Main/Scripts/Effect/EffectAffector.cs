/*
 * Moves or pins a spawned effect's Transform over time and reports when it is done. Each affector
 * records Time.time when it is constructed, and a subclass Init then places the Transform. The
 * owner calls Update once per frame and Final once Finished turns true. BaseAffector.Update marks
 * completion when the duration has elapsed, and the subclasses run their own motion around that
 * check. Final hands the effect's GameObject to the callback and drops the Transform reference, so
 * a second Final on a subclass returns early. UniqueID, the GameObject's instance ID, is the key
 * the owner uses to find and remove an affector.
 */
using System;
using UnityEngine;
using GameProto;
using Engine;
using Engine.Effect;
using Engine.Event;
using Engine.Resource;

namespace Engine.Effect
{
	/// <summary>
	/// 特效持续器基类
	/// </summary>
	public class BaseAffector
	{
        protected Transform m_Transfrom = null;         // 携带器关联的特效
		protected float m_StartTime = 0.0f;             // 初始时间点
		protected float m_Duration = 0.0f;              // 持续时间（<0时，表示不自动销毁）
		protected bool m_Finished = false;              // 完成状态
        /// <summary>
        /// Invoked from Final with the effect's GameObject, before the Transform reference is
        /// cleared.
        /// </summary>
        protected Func<GameObject, bool> m_Callback;    // 完成回调接口 参数1:特效对象 返回值: true--删除相关特效，false--只删除携带器
        /// <summary>
        /// Set from the effect GameObject's instance ID, so two affectors on the same effect share
        /// one ID.
        /// </summary>
        private int m_UniqueID = -1;

        public bool Finished { get { return m_Finished; } }

        /// <summary>
        /// trans must not be null, because its gameObject is read at once to build the ID.
        /// </summary>
        public BaseAffector(Transform trans, float duration, Func<GameObject, bool> callback)
        {
            m_Transfrom = trans;
            m_Duration = duration;
            m_Callback = callback;
            
            // 起始时间点
            m_StartTime = Time.time;

            // 外部指定特效对象的虚拟对象，请不要乱设置
            m_UniqueID = m_Transfrom.gameObject.GetInstanceID();
        }

        /// <summary>
        /// Finishes only when a non-negative duration has passed, so a negative duration never
        /// finishes here. Example: start 10.0 and duration 3 set Finished on the first frame whose
        /// Time.time is above 13.0. A duration of 0 finishes on the first frame where the time has
        /// moved past the start.
        /// </summary>
        public virtual void Update()
		{
            if (m_Duration >= 0 && Time.time > m_StartTime + m_Duration)
            {
                m_Finished = true;
            }
		}

        public virtual void Final()
        {
            // The callback runs while m_Transfrom is still set, so it receives the effect's
            // GameObject.
            if (m_Callback != null)
                m_Callback(m_Transfrom.gameObject);

            // 结束特效的携带器行为
            m_Transfrom = null;
        }

        public int UniqueID { get { return m_UniqueID; } }
	}

	/// <summary>
	/// 定位特效携带器
	/// </summary>
	public class FixedAffector : BaseAffector
	{
        public FixedAffector(Transform trans, float duration, Func<GameObject, bool> callback) : base(trans, duration, callback)
		{
		}

        /// <summary>
        /// Sets the world position and rotation once. Afterwards the affector does not move the
        /// Transform; it only times the duration.
        /// </summary>
        public void Init(Vector3 position, Quaternion rotation)
        {            
            if (m_Transfrom != null)
            {
                m_Transfrom.position = position;
                m_Transfrom.rotation = rotation;
            }
            else
            {
                Debug.Log("m_Transform is null or m_RelativeTransform is null!");
            }
        }

        public override void Update()
		{
            base.Update();
		}

        public override void Final()
        {
            // Returns early if Final has already cleared the Transform.
            if(m_Transfrom == null) return;

            // 恢复父对象和特效本地化位置设定
            m_Transfrom.position = Vector3.zero;
            // The pose is reset to world origin and identity rotation before base.Final runs the
            // callback.
            m_Transfrom.rotation = Quaternion.identity;

            base.Final();
        }
    }

	/// <summary>
	/// 附着携带器
	/// </summary>
	public class AttachAffector : BaseAffector
	{
        protected Transform m_AttachObject = null;  // 特效附着父对象

        public AttachAffector(Transform trans, float duration, Func<GameObject, bool> callback) : base(trans, duration, callback)
		{
        }

        /// <summary>
        /// Parents the effect to attachObject with zero local offset and rotation, so it follows
        /// that object from then on. A null attachObject leaves the effect where it is and logs
        /// nothing.
        /// </summary>
        public void Init(Transform attachObject)
        {
            m_AttachObject = attachObject;

            if (m_Transfrom != null)
            {
                Transform fatherTransform = m_AttachObject;
                if (fatherTransform != null)
                {
                    // 附着
                    m_Transfrom.parent = fatherTransform;
                    m_Transfrom.localPosition = Vector3.zero;
                    m_Transfrom.localRotation = Quaternion.identity;
                }                
            }
            else
            {
                Debug.Log("m_Transform is null or m_RelativeTransform is null!");
            }
        }

        public override void Update()
		{
            base.Update();
		}

        public override void Final()
        {
            if (m_Transfrom == null) return;

            // 取消附着
            m_Transfrom.parent = null;
            // Once unparented, a zero localPosition is the world origin.
            m_Transfrom.localPosition = Vector3.zero;

            base.Final();
        }
    }

    /// <summary>
    /// 移动携带器
    /// </summary>
    public class MovementAffector : BaseAffector
    {
		/// <summary>
		/// A linear curve from (0,0) to (1,1), so for t between 0 and 1 the curve value equals t.
		/// </summary>
		private AnimationCurve m_Curve = new AnimationCurve(new Keyframe[] { new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 1.0f) });

        private Vector3 m_Departure = Vector3.zero;     // 特效移动出发的本地坐标
        private Vector3 m_Destination = Vector3.zero;   // 特效移动目的本地坐标
        /// <summary>
        /// Used only when it is positive and shorter than the duration. Otherwise the movement
        /// spans the whole duration.
        /// </summary>
        private float m_MoveTime;                       // 特效移动时间（完成部分移动后，停止移动直到持续时间结束）

        public MovementAffector(Transform trans, float duration, float moveTime, Func<GameObject, bool> callback) : base(trans, duration, callback)
		{
            m_MoveTime = moveTime;
        }

        public void Init(Vector3 departure, Vector3 destination)
        {
            // 移动出发的本地坐标
            m_Departure = departure;

            // 移动目的本地坐标
            m_Destination = destination;

            // Both points are used with Transform.position, which is world space.
            if (m_Transfrom != null)
            {
                // 设置初始位置
                m_Transfrom.position = departure;
            }
        }

        /// <summary>
        /// t is the elapsed time divided by moveTime or by the duration, and the position is
        /// departure plus curve(t) times the full offset. Example: duration 5, moveTime 2,
        /// departure (0,0,0), destination (4,0,0) and 1 s elapsed give t 0.5 and position (2,0,0).
        /// With a duration of 0 or less, t stays 1 and the effect sits on the destination.
        /// </summary>
        public override void Update()
        {
            // 插值
            float t = 1.0f;

            if (m_Duration > 0)
            {
                if (m_MoveTime > 0 && m_MoveTime < m_Duration)
                    t = (Time.time - m_StartTime) / m_MoveTime;
                else
                    t = (Time.time - m_StartTime) / m_Duration;
            }

            if (m_Transfrom != null)
            {
                Vector3 goal = m_Curve.Evaluate(t) * (m_Destination - m_Departure);
                m_Transfrom.position = m_Departure + goal;
				// Turns the effect to face the destination every frame.
				m_Transfrom.LookAt( m_Destination );
            }
            else
            {
                // A cleared Transform ends the affector in this same frame.
                m_Finished = true;
            }            

            base.Update();
        }
    }

    /// <summary>
    /// 加速携带器
    /// </summary>
    public class AccelerateAffector : BaseAffector
    {
        private Vector3 m_StartPos = Vector3.zero;              // 起点
        private Vector3 m_StartSpeed = Vector3.zero;            // 起点的初速度
        private Vector3 m_AccelerateSpeed = Vector3.zero;       // 朝着目标点的加速度向量（等于目标点坐标减去起点坐标）

        public AccelerateAffector(Transform trans, float duration, Func<GameObject, bool> callback) : base(trans, duration, callback)
		{
        }

        public void Init(Vector3 startPos, Vector3 startSpeed, Vector3 accelerateSpeed)
        {
            m_StartPos = startPos;
            m_StartSpeed = startSpeed;
            m_AccelerateSpeed = accelerateSpeed;

            // 设置初始位置
            if (m_Transfrom != null)
            {
                m_Transfrom.position = startPos;
            }
        }

        /// <summary>
        /// The position comes from the total elapsed time rather than from per-frame steps.
        /// Example: startSpeed (1,0,0), accelerateSpeed (2,0,0) and 2 s elapsed give move = (1·2 +
        /// 0.5·2·4, 0, 0) = (6,0,0).
        /// </summary>
        public override void Update()
        {
            if (!m_Finished)
            {
                // The duration must be positive here. A negative duration, which never ends in the
                // base class, finishes this affector at once.
                if (m_Duration > 0 && m_Transfrom != null)
                {
                    // 累计当前正在进行的时间
                    float elapsedTime = Time.time - m_StartTime;

                    // 当前的的位移值 S = V0*t + 1/2t^2
                    Vector3 move = m_StartSpeed * elapsedTime + 0.5f * m_AccelerateSpeed * elapsedTime * elapsedTime;

                    // 移动
                    m_Transfrom.position = m_StartPos + move;
                }
                else
                {
                    m_Finished = true;
                }
            }

            base.Update();
        }
    }

    /// <summary>
    /// 追踪携带器
    /// </summary>
    public class FollowAffector : BaseAffector
    {
        private Transform m_TargetTrans = null;   // 追踪目标
        private float m_Speed = 0.0f;             // 特效飞行速度
        private float m_LastTime;               // 上次的时间点

        public FollowAffector(Transform trans, float duration, Func<GameObject, bool> callback) : base(trans, duration, callback)
		{
        }

        public void Init(Transform targetTrans, Vector3 startPos)
        {
            m_TargetTrans = targetTrans;
            m_LastTime = m_StartTime;

            // 设置初始位置
            if (m_Transfrom != null)
            {
                m_Transfrom.position = startPos;
            }
        }

        /// <summary>
        /// Each frame the effect covers the same fraction of the remaining gap to the target as the
        /// fraction of remaining time that has passed. Example: end 2.0, last 1.0 and now 1.5 give
        /// 0.5, so the effect covers half the current gap. A frame exactly at the end time gives 1
        /// and lands on the target.
        /// </summary>
        public override void Update()
        {
            if (!m_Finished)
            {
                if (m_Duration > 0 && m_Speed >= 0 && m_TargetTrans != null && m_Transfrom != null)
                {
                    float endTime = m_StartTime + m_Duration;

                    // 和目标的距离距离
                    float distance = (Time.time - m_LastTime) / (endTime - m_LastTime);

                    // 当前位置与目标焦点的向量
                    Vector3 CurLook = m_TargetTrans.position - m_Transfrom.position;

                    // 移动一段
                    Vector3 move = distance * CurLook + m_Transfrom.position;

                    // 移动
                    m_Transfrom.position = move;

                    // The next frame's fraction is measured from this frame's time.
                    m_LastTime = Time.time;
                }
                else
                {
                    m_Finished = true;
                }
            }

            base.Update();
        }
    }
}
