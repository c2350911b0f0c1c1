using UnityEngine;

// Keeps a UI node over a 3D target: each frame the node goes to the UI point over target + offset (turned with the
// target); Position keeps that point, its z the depth from the main camera. Auto-hide fades the node out while the
// target is behind the main camera.
public class UIFollow : UIWidget
{
    public Transform TargetTrans;
    public Vector3 Position;
    private Vector3 m_Offset;
    private bool m_AutoHide;

    public void FollowStart(Transform target, Vector3 offset, bool forceSync)
    {
        TargetTrans = target;
        m_Offset = offset;
        if (forceSync) FollowUpdate();
    }

    public void FollowStop()
    {
        TargetTrans = null;
    }

    public void SetAutoHide(bool autoHide)
    {
        m_AutoHide = autoHide;
        if (!autoHide) alpha = 1f;
    }

    public void FollowUpdate()
    {
        if (TargetTrans == null) return;
        Position = UITool.ConvertPosition(TargetTrans.position + TargetTrans.localRotation * m_Offset);
        transform.position = new Vector3(Position.x, Position.y, transform.position.z);
        if (m_AutoHide) alpha = Position.z > 0f ? 1f : 0f;
    }

    private void LateUpdate()
    {
        FollowUpdate();
    }
}
