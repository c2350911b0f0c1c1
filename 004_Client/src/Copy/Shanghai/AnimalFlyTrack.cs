/*
 * Moves the object along a path of points each frame at a fixed speed and turns it toward the
 * point it is heading for. Start records the start pose and calls FlyStart, which picks a random
 * wait and has BuildTrack turn m_FlyPoints into m_FlyTrack, adding the start position as the mode
 * requires. Update spends each frame's distance over as many track points as it covers. At the end
 * of the track it hides the object, snaps it back for another lap, or keeps wrapping the index
 * round the track.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AnimalFlyTrack : MonoBehaviour 
{
    /// <summary>
    /// Chooses how the track is built and what happens once the last track point is reached.
    /// </summary>
    public enum EFlyMode
    {
        Loop            = 0,//ÇúĎßŃ­ »·
        PingPong        = 1,//ÇúĎßČĄ·µ»Ř
        Round           = 2,//ÔÚ·ÉĐĐ·¶Î§ÄÚËć»úÔË¶Ż
        Once            = 3//Ö»ÔËĐĐŇ»´ÎŁ¬Íęłőºó×Ô¶Ż˛»żÉĽű
    }
    private Transform m_Trans;
    private Vector3 m_StartPos;
    private Quaternion m_StartRot;
    private float m_WaitTime;

    //------ą«żŞ˛ÎĘý-------
    public float m_Speed = 1.0f;
    public float m_RotSpeed = 1.0f;
    public Vector2 m_WaitRange = Vector2.zero;
    public EFlyMode m_FlyMode;
    public Vector3[] m_FlyPoints;

    //------ĚŘ˛ą˛ÎĘý--------
    private Vector3[] m_FlyTrack;
    private int m_NextIndex;

	// Use this for initialization
	private void Start () 
	{
        m_Trans = transform;
        m_StartPos = m_Trans.position;
        m_StartRot = m_Trans.rotation;
        FlyStart();
	}
    /// <summary>
    /// Re-reads the current pose as the start, so it must run after Start has assigned m_Trans;
    /// index 1 is the first target because track slot 0 is the start position itself.
    /// </summary>
    public void FlyStart()
    {
        m_StartPos = m_Trans.position;
        m_StartRot = m_Trans.rotation;
        m_WaitTime = Random.Range(m_WaitRange.x, m_WaitRange.y);
        m_NextIndex = 1;
        BuildTrack();
    }

    public void BuildTrack()
    {
        if (m_FlyPoints != null && m_FlyPoints.Length > 0)
        {
            switch (m_FlyMode)
            {
                case EFlyMode.Loop:
                case EFlyMode.Once:
                    m_FlyTrack = new Vector3[m_FlyPoints.Length + 1];
                    m_FlyTrack[0] = m_StartPos;
                    for (int i = 0; i < m_FlyPoints.Length; i++)
                    {
                        m_FlyTrack[i + 1] = m_FlyPoints[i];
                    }
                    break;
                // Points go forward then back: with points A, B, C the track is start, A, B, C, B,
                // A, start, so the last point appears only once.
                case EFlyMode.PingPong:
                    m_FlyTrack = new Vector3[m_FlyPoints.Length * 2 + 1];
                    m_FlyTrack[0] = m_StartPos;
                    for (int i = 0; i < m_FlyPoints.Length; i++)
                    {
                        m_FlyTrack[i + 1] = m_FlyPoints[i];
                        m_FlyTrack[m_FlyTrack.Length - 2 - i] = m_FlyPoints[i];
                    }
                    m_FlyTrack[m_FlyTrack.Length - 1] = m_StartPos;
                    break;
                // Start, the points, then start again; the index keeps growing in this mode, and
                // the modulo in Update carries it back round to slot 0.
                case EFlyMode.Round:
                    m_FlyTrack = new Vector3[m_FlyPoints.Length + 2];
                    m_FlyTrack[0] = m_StartPos;
                    for (int i = 0; i < m_FlyPoints.Length; i++)
                    {
                        m_FlyTrack[i + 1] = m_FlyPoints[i];
                    }
                    m_FlyTrack[m_FlyPoints.Length + 1] = m_StartPos;
                    break;
            }
        }
        else
        {
            m_FlyTrack = null;
        }
    }

	// Update is called once per frame
	private void Update () 
	{
        if (m_FlyTrack == null || m_FlyTrack.Length < 2)
            return;
        float delta = Time.deltaTime;
        // While waiting, delta turns negative and the frame is skipped; on the frame the wait runs
        // out only the overshoot moves the object, e.g. 0.1 s left and a 0.3 s frame give a delta
        // of 0.2.
        if (m_WaitTime > 0.0f)
        {
            m_WaitTime -= Time.deltaTime;
            delta = -(m_WaitTime);
        }
        if (delta <= 0.0f)
            return;
        float dist = delta * m_Speed;
        float d;
        Vector3 newPos = m_Trans.position;
        Vector3 target = m_Trans.position;
        int maxLoop = 1000;//·ŔËŔŃ­
        // Consumes this frame's distance point by point and advances the index past every point
        // reached; the counter caps the passes per frame.
        while ((--maxLoop) > 0)
        {
            target = m_FlyTrack[m_NextIndex % m_FlyTrack.Length];
            d = Vector3.Distance(newPos, target);
            if (d >= dist)
            {
                newPos += Vector3.Normalize(target - newPos) * dist;
                break;
            }
            else
            {
                dist -= d;
                m_NextIndex++;
            }
        }
        m_Trans.position = newPos;  
        Quaternion newRot = Quaternion.identity;
        newRot.SetLookRotation(target - newPos);
        m_Trans.rotation = Quaternion.Lerp(m_Trans.rotation, newRot, delta * m_RotSpeed);

        // Loop teleports from the last point back to the recorded start pose and waits again;
        // PingPong and Round fall through and rely on the modulo wrap above.
        if (m_NextIndex >= m_FlyTrack.Length)
        {
            if (m_FlyMode == EFlyMode.Once)
            {
                gameObject.SetActive(false);
            }
            else if (m_FlyMode == EFlyMode.Loop)
            {
                m_NextIndex = 1;
                m_Trans.position = m_StartPos;
                m_Trans.rotation = m_StartRot;
                m_WaitTime = Random.Range(m_WaitRange.x, m_WaitRange.y);
            }
        }
    }
    /// <summary>
    /// Marks the start in yellow and draws each track segment with its end point in green.
    /// </summary>
    void OnDrawGizmos()
    {
        Color old = Gizmos.color;
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(m_StartPos, 0.5f);
        Gizmos.color = Color.green;
        if (m_FlyTrack != null && m_FlyTrack.Length >= 2)
        {
            for (int i = 1; i < m_FlyTrack.Length; i++)
            {
                Gizmos.DrawSphere(m_FlyTrack[i], 0.25f);
                Gizmos.DrawLine(m_FlyTrack[i - 1], m_FlyTrack[i]);
            }
        }
        Gizmos.color = old;
    }
}
