using System.Collections.Generic;
using UnityEngine;

namespace Game.CameraCT
{
    // A camera path: keys of position and rotation, each with the time to reach it from the one before
    // (the first: from where the camera is).
    public class CameraTrack : ScriptableObject
    {
        public static bool ForceWarpModeClamp;

        public TrackLerpType m_RotLerpType = TrackLerpType.SLerp;
        public WrapMode m_WrapMode = WrapMode.Clamp;
        public List<Vector3> m_Pos = new List<Vector3>();
        public List<Quaternion> m_Rot = new List<Quaternion>();
        public List<float> m_Time = new List<float>();

        public int Count { get { return m_Pos.Count; } }

        public bool Loop { get { return m_WrapMode == WrapMode.Loop && !ForceWarpModeClamp; } }

        // idx < 0 (or past the end) appends a key
        public void SetData(int idx, Vector3 pos, Quaternion rot, float time)
        {
            if (idx < 0 || idx >= m_Pos.Count)
            {
                m_Pos.Add(pos);
                m_Rot.Add(rot);
                m_Time.Add(time);
                return;
            }
            m_Pos[idx] = pos;
            m_Rot[idx] = rot;
            m_Time[idx] = time;
        }
    }
}
