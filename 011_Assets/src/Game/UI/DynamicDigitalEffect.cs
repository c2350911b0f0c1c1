using UnityEngine;

// Rolls the number on its label from a start to an end value: the shown number is refreshed every refreshTime seconds
// while the label's scale follows mScaleAnim (0: normal, 1: numScale times); the roll lasts as long as the curve.
[RequireComponent(typeof(UILabel))]
public class DynamicDigitalEffect : MonoBehaviour
{
    public float numScale = 1.2f;
    public float refreshTime = 0.05f;
    public AnimationCurve mScaleAnim = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));

    private UILabel m_Label;
    private long m_Start, m_End, m_Shown;
    private float m_Time, m_NextRefresh;
    private bool m_Running;
    private Vector3 m_BaseScale;

    public long NewNumber
    {
        get { return m_End; }
        set
        {
            long shown = m_Shown;
            if (!m_Running) long.TryParse(GetComponent<UILabel>().text, out shown);
            SetStartNumber(shown, value);
        }
    }

    // start < 0: from zero. Setting NewNumber rolls on from the number shown.
    public void SetStartNumber(long start, long end)
    {
        if (m_Label == null) m_Label = GetComponent<UILabel>();
        if (!m_Running) m_BaseScale = transform.localScale;
        m_Start = start < 0 ? 0 : start;
        m_End = end;
        m_Time = 0f;
        m_NextRefresh = 0f;
        m_Running = true;
        Show(m_Start);
    }

    public void EndChange()
    {
        if (!m_Running) return;
        m_Running = false;
        transform.localScale = m_BaseScale;
        Show(m_End);
    }

    private void Show(long n)
    {
        m_Shown = n;
        m_Label.text = n.ToString();
    }

    private void Update()
    {
        if (!m_Running) return;
        m_Time += Time.deltaTime;
        Keyframe[] keys = mScaleAnim.keys;
        float length = keys.Length > 0 ? keys[keys.Length - 1].time : 0f;
        if (m_Time >= length)
        {
            EndChange();
            return;
        }
        transform.localScale = m_BaseScale * Mathf.Lerp(1f, numScale, mScaleAnim.Evaluate(m_Time));
        if (m_Time >= m_NextRefresh)
        {
            m_NextRefresh = m_Time + refreshTime;
            Show(m_Start + (long)((m_End - m_Start) * (double)(m_Time / length)));
        }
    }
}
