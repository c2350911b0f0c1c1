// Stand-in for WellFired uSequencer (a Unity add-on that cannot be had): a sequence (a prefab) with a duration and timed
// events on its children, played by the frame's time: each event fires once its time is passed.
using System;
using System.Linq;
using UnityEngine;

namespace WellFired
{
    public class USSequencer : MonoBehaviour
    {
        public float Duration;
        public event Action<USSequencer> PlaybackFinished;
        public float RunningTime { get; private set; }
        public bool IsPlaying { get; private set; }

        USEventBase[] m_Events;
        int m_Next;

        public void Play()
        {
            if (m_Events == null) m_Events = GetComponentsInChildren<USEventBase>(true).OrderBy(e => e.FireTime).ToArray();
            IsPlaying = true;
        }

        public void Pause()
        {
            IsPlaying = false;
        }

        public void Stop()
        {
            IsPlaying = false;
            RunningTime = 0;
            m_Next = 0;
        }

        void Update()
        {
            if (IsPlaying) UpdateSequencer(Time.deltaTime);
        }

        public void UpdateSequencer(float deltaTime)
        {
            RunningTime = Mathf.Min(RunningTime + deltaTime, Duration);
            while (IsPlaying && m_Next < m_Events.Length && m_Events[m_Next].FireTime <= RunningTime) m_Events[m_Next++].FireEvent();
            if (IsPlaying && RunningTime >= Duration)
            {
                Stop();
                if (PlaybackFinished != null) PlaybackFinished(this);
            }
        }
    }

    // a timed event of a sequence; Duration is how long it lasts (what it does with it is its own)
    public abstract class USEventBase : MonoBehaviour
    {
        public float FireTime;
        public float Duration;

        public abstract void FireEvent();
    }
}
