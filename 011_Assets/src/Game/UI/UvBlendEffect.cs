using UnityEngine;

// Scrolls the UV offset ("_UvOffset") of its UITexture's material at `speed` per second once begun.
[RequireComponent(typeof(UITexture))]
public class UvBlendEffect : MonoBehaviour
{
    public float speed = 0.1f;
    private float m_Offset;
    private bool m_Playing;

    public void Begin()
    {
        m_Offset = 0f;
        m_Playing = true;
    }

    private void Update()
    {
        Material mat = m_Playing ? GetComponent<UITexture>().material : null;
        if (mat == null) return;
        m_Offset = Mathf.Repeat(m_Offset + speed * Time.deltaTime, 1f);
        mat.SetFloat("_UvOffset", m_Offset);
    }
}
