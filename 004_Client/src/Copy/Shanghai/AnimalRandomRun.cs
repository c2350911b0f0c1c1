/*
 * Moves the object around a circle on the XZ plane in a loop of timed states: stand, an optional
 * idle, then a straight run to a random point, then stand again. Start registers the assigned
 * clips under fixed names and enters Stand. Update ticks the current state, and when its update
 * returns false it calls the next state's Start method, which resets the shared timer fields and
 * cross-fades to that state's clip.
 */
using UnityEngine;

[ExecuteInEditMode]
class AnimalRandomRun : MonoBehaviour 
{
    enum EState
    {
        Idle = 0,//idle
        Run = 1,//run
        Stand = 2,//ŐľÁ˘
        Count
    }
    /// <summary>
    /// Indexed by (int)EState, so this order must match the enum values; Count has no entry.
    /// </summary>
    static string[] ms_ClipNames = { "idle", "run", "stand" };
    private Transform m_Trans;
    private Animation m_Anim;
    public AnimationClip m_IdleClip;
    public AnimationClip m_RunClip;
    public AnimationClip m_StandClip;

    //------ą«żŞ˛ÎĘý-------
    public float m_Radius = 2.0f;//ÔË¶ŻµÄ·¶Î§°ëľ¶
    public Vector3 m_Center;//ÔË¶ŻµÄ updateÖĐŇÔ m_Center ÎŞÖĐĐÄĐÎłÉ·¶Î§
    public float m_Speed = 1.0f;//ÔË¶ŻËŮ¶Č
    /// <summary>
    /// The x and y components are the min and max seconds passed to Random.Range.
    /// </summary>
    public Vector2 m_StandTime = Vector2.one;
    /// <summary>
    /// When both bounds are zero or less, Update skips Idle and goes from Stand straight to Run.
    /// </summary>
    public Vector2 m_IdleTime = Vector2.zero;
    public float m_RotateTime = 0.5f;//»¨¶ąÉŮĂëżŞĘĽ×ŞÍä

    //------ÄÚ˛ż˛ÎĘý-----
    private Vector3 m_RunStart;
    private Vector3 m_RunEnd;
    private Quaternion m_StartRot;
    private Quaternion m_EntRot;

    private EState m_State;
    private float m_CurStateTime;
    private float m_MaxStateTime;

	// Use this for initialization
	void Start () 
	{
        m_Trans = transform;
        m_Anim = GetComponent<Animation>();
        // Overwrites any inspector value, so the run area is centred on the starting position.
        m_Center = m_Trans.position;
        m_State = EState.Stand;
        m_CurStateTime = 0.0f;
        m_MaxStateTime = 0.0f;
        if (m_IdleClip != null)
            m_Anim.AddClip(m_IdleClip, ms_ClipNames[0]);
        else
            Debug.LogWarning("AnimalRandomRun can not find Idle clip", this);
        if (m_RunClip != null)
            m_Anim.AddClip(m_RunClip, ms_ClipNames[1]);
        else
            Debug.LogWarning("AnimalRandomRun can not find Run clip", this);
        if (m_StandClip != null)
            m_Anim.AddClip(m_StandClip, ms_ClipNames[2]);
        else
            Debug.LogWarning("AnimalRandomRun can not find Stand clip", this);
        StartStand();
	}
	
	// Update is called once per frame
	void Update () 
	{
	    switch (m_State)
        {
            case EState.Idle:
                if (!UpdateIdle(Time.deltaTime))
                {
                    StartRun();
                }
                break;
            case EState.Run:
                if (!UpdateRun(Time.deltaTime))
                {
                    StartStand();
                }
                break;
            case EState.Stand:
                if (!UpdateStand(Time.deltaTime))
                {
                    // Both bounds are checked because one positive bound is enough to give a
                    // nonzero random idle time.
                    if (m_IdleTime.x > 0.0f || m_IdleTime.y > 0.0f)
                    {
                        StartIdle();
                    }
                    else
                    {
                        StartRun();
                    }
                }
                break;
        }
	}
    void PlayStateAnim()
    {
        // States without an assigned clip keep playing the previous animation.
        if (m_Anim != null && m_Anim.GetClip(ms_ClipNames[(int)m_State]) != null)
        {
            m_Anim.CrossFade(ms_ClipNames[(int)m_State], 0.5f);
        }
    }
    bool StartRun()
    {
        // On false nothing changes, so the expired state fails again next frame and StartRun is
        // retried every frame.
        if (m_Radius > 0.0f && m_Speed > 0.0)
        {
            m_State = EState.Run;
            m_RunStart = m_Trans.position;
            m_RunEnd = m_RunStart;
            float dist = 0.0f;
            int maxLoop = 1000;
            // Samples a uniform angle and scaled radius until the target lies at least m_Radius
            // from the start, with at most 999 tries; after that the last sample is kept even if
            // it is closer. Starting from the centre, only a sample with full radius qualifies, so
            // the cap is usually reached.
            while (dist < m_Radius && (--maxLoop) > 0)
            {
                float rot = Random.Range(0.0f, Mathf.PI * 2.0f);
                float len = m_Radius * Random.Range(0.0f, 1.0f);

                m_RunEnd = m_Center + new Vector3(Mathf.Cos(rot) * len, 0.0f, Mathf.Sin(rot) * len);
                dist = Vector3.Distance(m_RunStart, m_RunEnd);
            }
            // Duration from constant speed, e.g. 3 units at speed 1.5 gives 2 seconds.
            m_MaxStateTime = dist / m_Speed;
            m_StartRot = m_Trans.rotation;
            m_EntRot = Quaternion.identity;
            m_EntRot.SetLookRotation(m_RunEnd - m_RunStart);
            m_CurStateTime = 0.0f;
            PlayStateAnim();
            return true;
        }
        return false;
    }
    bool UpdateRun(float delta)
    {
        m_CurStateTime += delta;
        if (m_CurStateTime >= m_MaxStateTime)
        {
            // Snaps exactly onto the target so the frame that overshoots the duration leaves no
            // gap.
            m_Trans.position = m_RunEnd;
            return false;
        }
        else
        {
            float percent = m_CurStateTime / m_MaxStateTime;
            m_Trans.position = Vector3.Lerp(m_RunStart, m_RunEnd, percent);
            // The turn finishes within m_RotateTime or the whole run, whichever is shorter; e.g.
            // with a 2 s run and 0.5 s turn, at 0.25 s rotP is 0.5.
            float rotP = Mathf.Clamp01(m_CurStateTime / Mathf.Min(m_MaxStateTime, m_RotateTime));
            m_Trans.rotation = Quaternion.Lerp(m_StartRot, m_EntRot, rotP);
            return true;
        }
    }
    bool StartIdle()
    {
        m_State = EState.Idle;
        m_CurStateTime = 0.0f;
        m_MaxStateTime = Random.Range(m_IdleTime.x, m_IdleTime.y);
        PlayStateAnim();
        return true;
    }
    bool UpdateIdle(float delta)
    {
        m_CurStateTime += delta;
        if (m_CurStateTime >= m_MaxStateTime)
        {
            return false;
        }
        return true;
    }
    bool StartStand()
    {
        m_State = EState.Stand;
        m_CurStateTime = 0.0f;
        m_MaxStateTime = Random.Range(m_StandTime.x, m_StandTime.y);
        PlayStateAnim();
        return true;
    }
    bool UpdateStand(float delta)
    {
        m_CurStateTime += delta;
        if (m_CurStateTime >= m_MaxStateTime)
        {
            return false;
        }
        return true;
    }
    void OnDrawGizmos()
    {
        Color old = Gizmos.color;
        Vector3 yOffset = new Vector3(0, 1.0f, 0);
        // Draws 36 segments of 10 degrees each: red spokes from the centre and 1-unit vertical
        // posts, plus cyan rims at ground level and 1 unit up.
        for (int i = 0; i < 36; i++)
        {
            Vector3 a = m_Center;
            float rad = Mathf.PI * 2.0f * i / 36.0f;
            a.x += Mathf.Cos(rad) * m_Radius;
            a.z += Mathf.Sin(rad) * m_Radius;
            Vector3 b = m_Center;
            float rad2 = Mathf.PI * 2.0f * (i + 1) / 36.0f;
            b.x += Mathf.Cos(rad2) * m_Radius;
            b.z += Mathf.Sin(rad2) * m_Radius;
            
            Gizmos.color = Color.red;
            Gizmos.DrawLine(m_Center, a);
            Gizmos.DrawLine(a, a + yOffset);

            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(a, b);
            Gizmos.DrawLine(a + yOffset, b + yOffset);
        }
        Gizmos.color = old;
    }
}
