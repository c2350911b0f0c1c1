/*
 * Keeps two NGUI transforms aligned with the on-screen joystick. Init stores the area and touch
 * transforms, OnJoystickGUI turns the joystick's screen rectangles into world positions through
 * the current UI camera and moves the transforms there, and Close drops both references so that
 * later calls return early.
 */
using UnityEngine;

public class UIJoyStickPanel
{
    public static UIJoyStickPanel Create()
    {
        UIJoyStickPanel panel = new UIJoyStickPanel();
        return panel;
    }

    //超出轮盘范围后可拖动区域
    Rect mZone;
    Vector3 tempPos = Vector3.zero;

    Transform m_JoystickAreaZone;
    Transform m_JoystickTouchZone;

    public void Init(Transform areazoneName, Transform touchzoneName)
    {
        m_JoystickAreaZone = areazoneName;
        m_JoystickTouchZone = touchzoneName;
    }

    public void Close()
    {
        m_JoystickAreaZone = null;
        m_JoystickTouchZone = null;
    }

	public void OnJoystickGUI(Rect zone, Rect touch)
    {
        if (m_JoystickAreaZone == null || m_JoystickTouchZone == null)
        { return ; }
        if (UICamera.currentCamera == null) { return; }

        if (m_JoystickAreaZone != null)
        {
            // The area transform moves only when the zone's lower-left corner differs from the
            // last one applied, while the touch transform is repositioned on every call.
            if (mZone.xMin != zone.xMin || mZone.yMin != zone.yMin)
            {
                tempPos.Set(zone.xMin, zone.yMin, 0.0f);
                tempPos = UICamera.currentCamera.ScreenToWorldPoint(tempPos);
                tempPos.z = 0.0f;
                m_JoystickAreaZone.position = tempPos;
                mZone = zone;
            }
        }

        if (m_JoystickTouchZone != null)
        {
            tempPos.Set(touch.xMin, touch.yMin, 0.0f);
            tempPos = UICamera.currentCamera.ScreenToWorldPoint(tempPos);
            tempPos.z = 0.0f;
            m_JoystickTouchZone.position = tempPos;
        }
	}
}
