/* 类: AnimationLine
 * 描述: 动画曲线
 */
using UnityEngine;
using System;

[Serializable]
public class AnimationLine
{
    /// <summary>
    /// Time/value pair for one point of the line; Equals compares both fields with exact float
    /// equality and takes a parameter of this type rather than overriding object.Equals.
    /// </summary>
    [Serializable]
    public class AnimLinePoint
    {
        public float m_Time;
        public float m_Value;

        public AnimLinePoint(float time, float value)
        {
            this.m_Time = time;
            this.m_Value = value;
        }

        public bool Equals(AnimLinePoint other)
        {
            return m_Time == other.m_Time && m_Value == other.m_Value;
        }

        public void CloneFrom(AnimLinePoint other)
        {
            this.m_Time = other.m_Time;
            this.m_Value = other.m_Value;
        }
    }

    /// <summary>
    /// GetValue expects these points in ascending m_Time order, because it returns in the first
    /// segment whose end time exceeds the lookup time.
    /// </summary>
    public AnimLinePoint[] m_LinePoints;
    public WrapMode m_PreWrapMode = WrapMode.ClampForever;
    public WrapMode m_PostWrapMode = WrapMode.ClampForever;

    /// <summary>
    /// Without input the line is two points (0,0) and (1,0), so every lookup yields 0.
    /// </summary>
    public AnimationLine()
    {
        if (m_LinePoints == null)
        {
            m_LinePoints = new AnimLinePoint[2];
            m_LinePoints[0] = new AnimLinePoint(0, 0);
            m_LinePoints[1] = new AnimLinePoint(1, 0);
        }
    }

    /// <summary>
    /// Each vector's x becomes a point's time and y its value; a null array gives the same flat
    /// default as the parameterless constructor.
    /// </summary>
    public AnimationLine(Vector2[] points)
    {
        if (points == null)
        {
            m_LinePoints = new AnimLinePoint[2];
            m_LinePoints[0] = new AnimLinePoint(0, 0);
            m_LinePoints[1] = new AnimLinePoint(1, 0);
        }
        else
        {
            m_LinePoints = new AnimLinePoint[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                m_LinePoints[i] = new AnimLinePoint(points[i].x, points[i].y);
            }
        }
    }

    public float GetValue(float t)
    {
        float newT = 0;

        // Only t above 1 is remapped, so the curve is assumed to span times 0 to 1; e.g. t = 1.25
        // gives 0.25 under Loop, while under PingPong floor(0.25) = 0 is even, giving 1 - 0.25 =
        // 0.75, and t = 2.25 gives floor 1, odd, so 0.25.
        if (t > 1)
        {
            if (m_PostWrapMode == WrapMode.Loop)
                newT = (t - 1) % 1;
            else if (m_PostWrapMode == WrapMode.PingPong)
            {
                if (Math.Floor((t - 1) / 1) % 2 == 0)
                    newT = 1 - ((t - 1) % 1);
                else
                    newT = (t - 1) % 1;
            }
            else
                newT = t;
        }
        else
            newT = t;

        if (m_LinePoints.Length == 0)
            return 0;

        // Linear interpolation inside the matched segment, e.g. points (0,0) and (1,10) with newT
        // 0.25 give 0 + 10 / 1 * 0.25 = 2.5; times before the first point return 0.
        for (int i = 1; i < m_LinePoints.Length; i++)
        {
            if (newT >= m_LinePoints[0].m_Time
                && newT < m_LinePoints[i].m_Time)
            {
                return m_LinePoints[i - 1].m_Value
                    + (m_LinePoints[i].m_Value - m_LinePoints[i - 1].m_Value) /
                    (m_LinePoints[i].m_Time - m_LinePoints[i - 1].m_Time) *
                    (newT - m_LinePoints[i - 1].m_Time);
            }
            else if (newT < m_LinePoints[0].m_Time)
            {
                return 0;
            }
        }

        // Reached when newT is at or past the last point's time, or when there is only one point,
        // so clamping modes hold the final value.
        return m_LinePoints[m_LinePoints.Length - 1].m_Value;
    }
}
