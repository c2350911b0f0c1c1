using System;
using System.Globalization;
using UnityEngine;
using Game.Common;

namespace Game.CameraCT
{
    // What the camera components share: run/suspend state; CameraManager runs the highest-priority running one.
    public abstract class CameraComponentBase : ICameraComponent
    {
        bool m_Running;
        bool m_Suspended;

        public bool Running { get { return m_Running && !m_Suspended; } }
        public abstract int Priority { get; }
        public abstract ECameraType GetCameraType();
        public abstract void UpdateCamera();

        public virtual void Stop() { m_Running = false; }
        public void Resume() { m_Suspended = false; }
        public void Suspend() { m_Suspended = true; }
        protected void Start() { m_Running = true; }

        protected static Transform Cam { get { return CameraManager.Instance.Main.transform; } }
    }

    // A value moved from one end to the other over a time (and back again when round).
    class Tween
    {
        Vector3 m_From, m_To;
        float m_Time, m_T = -1;
        bool m_Round;

        public void Begin(Vector3 from, Vector3 to, float time, bool round)
        {
            m_From = from; m_To = to; m_Time = time; m_Round = round; m_T = 0;
        }

        public void Cancel() { m_T = -1; }

        public void Step(ref Vector3 v)
        {
            if (m_T < 0) return;
            m_T += Time.deltaTime;
            float f = m_Time > 0 ? m_T / m_Time : 2;
            if (f >= (m_Round ? 2 : 1))
            {
                v = m_Round ? m_From : m_To;
                m_T = -1;
                return;
            }
            v = Vector3.Lerp(m_From, m_To, f > 1 ? 2 - f : f);
        }
    }

    // Third-person follow: the camera looks at the target from the height and distance of the sight (a float between
    // the preset sights), times the zoom; the view adds a pan (x, y) and a turn about the target.
    public class CameraFollow : CameraComponentBase
    {
        static readonly Vector2[] ms_Sights = { new Vector2(3, 6), new Vector2(5, 10), new Vector2(8, 15) };

        Transform m_Target;
        float m_Sight = 1;
        Vector3 m_View;
        readonly Tween m_SightTween = new Tween();
        readonly Tween m_ViewTween = new Tween();
        public float Zoom = 1;
        public bool PlayForward;

        public override int Priority { get { return (int)EPriority.Low; } }
        public override ECameraType GetCameraType() { return ECameraType.TrackCam; }

        public static bool IsSight(int idx) { return idx >= 0 && idx < ms_Sights.Length; }

        public float Sight
        {
            get { return m_Sight; }
            set { m_SightTween.Cancel(); m_Sight = Mathf.Clamp(value, 0, ms_Sights.Length - 1); }
        }

        public void Follow(Transform target)
        {
            m_Target = target;
            if (target != null) Start(); else Stop();
        }

        public void TweenSight(int idx, float time, bool round)
        {
            m_SightTween.Begin(new Vector3(m_Sight, 0, 0), new Vector3(idx, 0, 0), time, round);
        }

        public void ChangeView(float x, float y, float turn, float time)
        {
            m_ViewTween.Begin(m_View, new Vector3(x, y, turn), time, false);
        }

        public override void UpdateCamera()
        {
            if (m_Target == null) { Stop(); return; }
            Vector3 s = new Vector3(m_Sight, 0, 0);
            m_SightTween.Step(ref s);
            m_Sight = s.x;
            m_ViewTween.Step(ref m_View);
            int i = Mathf.Min((int)m_Sight, ms_Sights.Length - 2);
            Vector2 hd = Vector2.Lerp(ms_Sights[i], ms_Sights[i + 1], m_Sight - i);
            Quaternion turn = Quaternion.Euler(0, m_View.z + (PlayForward ? m_Target.eulerAngles.y : 0), 0);
            Vector3 look = m_Target.position + turn * new Vector3(m_View.x, m_View.y, 0);
            Transform cam = Cam;
            cam.position = look + turn * new Vector3(0, hd.x, -hd.y) * Zoom;
            cam.LookAt(look);
        }
    }

    // Runs a CameraTrack (from data, or read from a file by Parse). Keys are in the target's space (world without one);
    // the road ends holding the last key, or loops.
    public class CameraRoadByFile : CameraComponentBase
    {
        public enum RoadMode
        {
            Fixed,  // the road stays where the target was when it began
            Follow, // the road moves with the target
        }

        CameraTrack m_Track;
        Transform m_Target;
        RoadMode m_Mode;
        Vector3 m_AnchorPos, m_StartPos;
        Quaternion m_AnchorRot, m_StartRot;
        float m_Time;

        public override int Priority { get { return (int)EPriority.Normal; } }
        public override ECameraType GetCameraType() { return ECameraType.SmoothCam; }

        public void Play(Transform target, CameraTrack track, RoadMode mode)
        {
            m_Track = track; m_Target = target; m_Mode = mode; m_Time = 0;
            Anchor();
            Quaternion inv = Quaternion.Inverse(m_AnchorRot);
            m_StartPos = inv * (Cam.position - m_AnchorPos);
            m_StartRot = inv * Cam.rotation;
            Start();
        }

        void Anchor()
        {
            m_AnchorPos = m_Target != null ? m_Target.position : Vector3.zero;
            m_AnchorRot = m_Target != null ? m_Target.rotation : Quaternion.identity;
        }

        public override void UpdateCamera()
        {
            if (m_Mode == RoadMode.Follow && m_Target != null) Anchor();
            m_Time += Time.deltaTime;
            float t = m_Time, first = m_Track.m_Time[0], total = 0;
            foreach (float d in m_Track.m_Time) total += d;
            if (m_Track.Loop && t > total && total > first) t = first + (t - first) % (total - first);
            Vector3 pos = m_StartPos;
            Quaternion rot = m_StartRot;
            for (int i = 0; i < m_Track.Count; ++i)
            {
                float d = m_Track.m_Time[i];
                if (t < d)
                {
                    pos = Vector3.Lerp(pos, m_Track.m_Pos[i], t / d);
                    rot = m_Track.m_RotLerpType == TrackLerpType.Lerp ? Quaternion.Lerp(rot, m_Track.m_Rot[i], t / d) : Quaternion.Slerp(rot, m_Track.m_Rot[i], t / d);
                    break;
                }
                t -= d;
                pos = m_Track.m_Pos[i];
                rot = m_Track.m_Rot[i];
            }
            Cam.position = m_AnchorPos + m_AnchorRot * pos;
            Cam.rotation = m_AnchorRot * rot;
        }

        // A road file: one key a line, "time x y z pitch yaw roll" (time: seconds from the key before, the first from
        // where the camera is); "wrap Loop|Clamp" and "lerp Lerp|SLerp" set the track's wrap mode and rotation lerp;
        // '#' starts a comment. A bad line or no key gives null.
        public static CameraTrack Parse(string name, string text)
        {
            CameraTrack track = ScriptableObject.CreateInstance<CameraTrack>();
            track.name = name;
            string[] lines = text.Split('\n');
            for (int n = 0; n < lines.Length; ++n)
            {
                string line = lines[n].Split('#')[0].Trim();
                if (line.Length == 0) continue;
                string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (w[0] == "wrap") track.m_WrapMode = (WrapMode)Enum.Parse(typeof(WrapMode), w[1]);
                    else if (w[0] == "lerp") track.m_RotLerpType = (TrackLerpType)Enum.Parse(typeof(TrackLerpType), w[1]);
                    else
                    {
                        float[] v = new float[7];
                        for (int i = 0; i < 7; ++i) v[i] = float.Parse(w[i], CultureInfo.InvariantCulture);
                        if (w.Length != 7 || v[0] < 0) throw new FormatException();
                        track.SetData(-1, new Vector3(v[1], v[2], v[3]), Quaternion.Euler(v[4], v[5], v[6]), v[0]);
                    }
                }
                catch (Exception)
                {
                    GameLog.LogWarning(string.Format("CameraRoadByFile: {0} line {1} is not a key: {2}", name, n + 1, line));
                    return null;
                }
            }
            if (track.Count > 0) return track;
            GameLog.LogWarning("CameraRoadByFile: no key in " + name);
            return null;
        }
    }

    // A camera animation: the clip moves the node "camera" of a rig put at the target (turned round with changeAxis);
    // the camera blends over from where it was in the tween time and is given back when the clip ends.
    public class CameraAnim : CameraComponentBase
    {
        Animation m_Anim;
        Transform m_Node, m_Target;
        bool m_ChangeAxis;
        float m_Tween, m_Time;
        Vector3 m_FromPos;
        Quaternion m_FromRot;

        public override int Priority { get { return (int)EPriority.High; } }
        public override ECameraType GetCameraType() { return ECameraType.AnimCam; }

        public void Play(AnimationClip clip, Transform target, float tween, float normTime, bool changeAxis)
        {
            if (m_Anim == null)
            {
                m_Anim = new GameObject("camera_anim").AddComponent<Animation>();
                m_Anim.transform.parent = CameraManager.Instance.transform;
                m_Node = new GameObject("camera").transform;
                m_Node.parent = m_Anim.transform;
            }
            m_Anim.AddClip(clip, clip.name);
            m_Anim.Play(clip.name);
            m_Anim[clip.name].normalizedTime = normTime;
            m_Target = target; m_Tween = tween; m_ChangeAxis = changeAxis; m_Time = 0;
            m_FromPos = Cam.position;
            m_FromRot = Cam.rotation;
            Start();
        }

        public override void Stop()
        {
            base.Stop();
            if (m_Anim != null) m_Anim.Stop();
        }

        public override void UpdateCamera()
        {
            if (!m_Anim.isPlaying || m_Target == null) { Stop(); return; }
            m_Anim.transform.position = m_Target.position;
            m_Anim.transform.rotation = m_ChangeAxis ? m_Target.rotation * Quaternion.Euler(0, 180, 0) : m_Target.rotation;
            m_Time += Time.deltaTime;
            float f = m_Tween > 0 ? m_Time / m_Tween : 1;
            Cam.position = Vector3.Lerp(m_FromPos, m_Node.position, f);
            Cam.rotation = Quaternion.Slerp(m_FromRot, m_Node.rotation, f);
        }
    }

    // Shakes the camera up and down about where it would be; Restore takes the last offset back.
    public class CameraShakeComponent : CameraComponentBase
    {
        [Serializable]
        public class CameraShakeData
        {
            public float amplitude;       // metres
            public float cycle;           // seconds a swing
            public float cycleCount;      // swings
            public float ampAcceleration; // amplitude change a second
        }

        CameraShakeData m_Data;
        float m_Time;
        Vector3 m_Offset;

        public override int Priority { get { return (int)EPriority.High; } }
        public override ECameraType GetCameraType() { return ECameraType.None; }

        public void Begin(CameraShakeData data)
        {
            m_Data = data;
            m_Time = 0;
            Start();
        }

        public void Restore()
        {
            Cam.position -= m_Offset;
            m_Offset = Vector3.zero;
        }

        public override void UpdateCamera()
        {
            m_Time += Time.deltaTime;
            if (m_Data.cycle <= 0 || m_Time >= m_Data.cycle * m_Data.cycleCount) { Stop(); return; }
            float amp = Mathf.Max(0, m_Data.amplitude + m_Data.ampAcceleration * m_Time);
            m_Offset = Cam.up * (amp * Mathf.Sin(2 * Mathf.PI * m_Time / m_Data.cycle));
            Cam.position += m_Offset;
        }
    }
}
