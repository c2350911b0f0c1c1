using UnityEngine;

// Scrolls the scroll view on its object by Speed UI units a second along the view's axis while moving: forward shows
// what comes after (the content goes left or up), else what comes before.
public class UIAutoScroll : MonoBehaviour
{
    public float Speed = 50f;
    private float m_Direction;

    public void Move(bool forward)
    {
        m_Direction = forward ? 1f : -1f;
    }

    public void Stop()
    {
        m_Direction = 0f;
    }

    private void Update()
    {
        if (m_Direction == 0f) return;
        UIScrollView sv = GetComponent<UIScrollView>();
        float d = m_Direction * Speed * Time.deltaTime;
        sv.MoveRelative(sv.movement == UIScrollView.Movement.Vertical ? new Vector3(0f, d, 0f) : new Vector3(-d, 0f, 0f));
    }
}
