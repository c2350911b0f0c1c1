using UnityEngine;

// Slides an anchored node in: Play puts it `from` (a direction) times the light or heavy offset away from where it
// rests and it eases back, covering the light or heavy strength part of the way per second.
public class UIAnchorAni : MonoBehaviour
{
    public static float LightMoveOffect = 100f;
    public static float HeavyMoveOffect = 200f;
    public static float LigthMoveStrength = 10f;
    public static float HeavyMoveStrength = 6f;

    public Vector3 from = Vector3.left;
    public bool heavy;
    private Vector3 m_Rest;
    private bool m_HasRest;
    private bool m_Playing;

    public void Play()
    {
        if (!m_HasRest) { m_Rest = transform.localPosition; m_HasRest = true; }
        transform.localPosition = m_Rest + from * (heavy ? HeavyMoveOffect : LightMoveOffect);
        m_Playing = true;
    }

    private void Update()
    {
        if (!m_Playing) return;
        float k = Mathf.Clamp01((heavy ? HeavyMoveStrength : LigthMoveStrength) * Time.deltaTime);
        Vector3 p = Vector3.Lerp(transform.localPosition, m_Rest, k);
        if ((p - m_Rest).sqrMagnitude < 0.01f) { p = m_Rest; m_Playing = false; }
        transform.localPosition = p;
    }
}
