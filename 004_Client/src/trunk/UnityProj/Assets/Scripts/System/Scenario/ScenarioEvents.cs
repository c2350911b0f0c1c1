using UnityEngine;
using WellFired;

// The cut-scene events a sequence carries (uSequencer events): each hands its data to ScenarioManager's adapters.
public class ScenarioTextEvent : USEventBase
{
    public int m_DialogId;

    public override void FireEvent()
    {
        ScenarioManager.Instance.Subtitle.PlayText(m_DialogId, Duration);
    }
}

// the camera along keys (time: seconds from the key before)
public class ScenarioCameraMoveEvent : USEventBase
{
    public Vector3[] m_Positions;
    public Quaternion[] m_Rotations;
    public float[] m_Times;

    public override void FireEvent()
    {
        ScenarioManager.Instance.Camera.MoveToLerp(m_Positions, m_Rotations, m_Times);
    }
}

public class ScenarioEntityCreateEvent : USEventBase
{
    public int m_MarkId;
    public int m_TableId;

    public override void FireEvent()
    {
        ScenarioManager.Instance.Entity.Create(m_MarkId, m_TableId);
    }
}

// the marked entity to a place and facing (euler) over Duration
public class ScenarioEntityMoveEvent : USEventBase
{
    public int m_MarkId;
    public Vector3 m_Position;
    public Vector3 m_Rotation;

    public override void FireEvent()
    {
        ScenarioManager.Instance.Entity.MoveToLerp(m_MarkId, m_Position, m_Rotation, Duration);
    }
}
