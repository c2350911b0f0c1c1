/*
 * Wraps one AudioSource on its own GameObject and plays one AudioInfo at a time on the channel set
 * by AudioManager. Play starts the clip and arms a timer; Update counts it down and stops a
 * non-looping clip when it runs out, while keeping the AudioInfo so the manager can still reclaim
 * the clip. Pause and RePlay only set volume to 0 or 1.
 */
using UnityEngine;

using Engine.Resource;

namespace Engine.Audio
{
    public class AudioPlayer : MonoBehaviour
    {
        /// <summary>
        /// Shared by all players: each read of GetNewChannel decrements first, giving -2, -3, -4
        /// and so on, so auto channels never equal -1 or any channel &gt;= 0.
        /// </summary>
        static int ms_ChanelIncrease = -1;

        public static int GetNewChannel
        {
            get { return --ms_ChanelIncrease; }
        }

        /// <summary>
        /// Seconds left before Update stops the clip; 0 or below means no timed stop is pending.
        /// </summary>
        float m_Timer = 0f;

        AudioInfo m_Info = null;
        public AudioInfo Info
        {
            get { return m_Info; }
        }
        public AudioClip Clip
        {
            get
            {
                return (m_Info != null) ? m_Info.clip : null;
            }
        }

        AudioSource m_Audio;

        int m_Channel;

        public bool IsPlaying
        {
            get { return (m_Audio != null) && m_Audio.isPlaying; }
        }

        public bool IsPlay(string name)
        {
            if (m_Audio == null)
                return false;
            if(m_Info == null)
                return false;
            if (!m_Audio.isPlaying)
                return false;
            return (name == m_Info.name);
        }

        public string ClipName
        {
            get
            {
                return (m_Info != null) ? m_Info.name : string.Empty;
            }
        }

        public int GetChanel
        {
            get { return m_Channel; }
        }

        void Awake()
        {
            m_Audio = GetComponent<AudioSource>();
            if (m_Audio == null)
            {
                m_Audio = gameObject.AddComponent<AudioSource>();
            }
        }
      
        /// <summary>
        /// Must run before Play; a negative channel is replaced with a new auto channel.
        /// </summary>
        public void Init(GameObject parent, int channel)
        {
            transform.parent = parent.transform;
            transform.localPosition = Vector3.zero;
            if (channel < 0)
            {
                m_Channel = GetNewChannel;
            }
            else
            {
                m_Channel = channel;
            }

        }
       
        /// <summary>
        /// Loads audio data first if the clip was unloaded. A duration of -1 stops the clip 0.1 s
        /// after its length (a 2.5 s clip gets a 2.6 s timer); any other value is used as is, and 0
        /// or less arms no timed stop.
        /// </summary>
        public void Play(AudioInfo info)
        {
            if (info.clip.loadState == AudioDataLoadState.Unloaded)
            {
                info.clip.LoadAudioData();
            }
            if (m_Audio == null)
            {
                Debug.LogWarning("Error! m_ListAudio is Null");
                return;
            }
            m_Info = info;

            m_Audio.clip = info.clip;
            m_Audio.loop = info.loop;
            m_Audio.spread = 96;
            m_Audio.rolloffMode = AudioRolloffMode.Custom;

            try
            {
                m_Audio.Play();
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("AudioPlayer::Play hit Exception  "+ info.name+ e.ToString());
            }
            if (info.duration == -1f)
            {
                m_Timer = info.clip.length + 0.1f;
            }
            else
            {
                m_Timer = info.duration;
            }

        }
      
        public void RePlay()
        {
            if (m_Audio != null)
            {
                m_Audio.volume = 1;
            }
        }

        public void Pause()
        {
            if (m_Audio != null)
            {
                m_Audio.volume = 0;
            }
        }
        /// <summary>
        /// The AudioSource clip is cleared only if it was playing, but the AudioInfo is always
        /// dropped, so Clip reads null afterwards and the manager does not reclaim it again.
        /// </summary>
        public void Stop()
        {
            if (m_Audio != null)
            {
                if (m_Audio.isPlaying)
                {
                    m_Audio.Stop();
                    m_Audio.clip = null;
                }
            }
            m_Info = null;
        }

        /// <summary>
        /// Looping clips are not stopped when the timer runs out. After a timed stop m_Info is
        /// kept, so IsPlaying is false while Clip is still set, which is how the manager finds idle
        /// players whose clip can go back to its cache.
        /// </summary>
        void Update()
        {
            if (m_Timer <= 0)
                return;
            m_Timer -= Time.deltaTime;
            if (m_Timer <= 0 && !m_Audio.loop)
            {
                if (m_Audio != null)
                {
                    if (m_Audio.isPlaying)
                    {
                        m_Audio.Stop();
                        m_Audio.clip = null;
                    }
                }
            }
        }
    }

}
