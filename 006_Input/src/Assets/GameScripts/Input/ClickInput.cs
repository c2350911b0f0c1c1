/*
 * Update keeps a single armed-press state across frames, and nothing but Update and Final change
 * it. It reads the first touch, or the left mouse button when no finger is down. A press arms the
 * tap; drifting too far disarms it; a release while still armed sends the release position to
 * Click. Click raycasts through three stages and stops at the first hit.
 */
using System;
using UnityEngine;
using Game.GameInput;

// Turns a tap (press and release without dragging) into a click: on NGUI widgets, else on an object of the click
// layers (entities first), else on the ground (InputManager's hit plane). Taps in the joystick area are left to it.
public class ClickInput
{
    /// <summary>
    /// Size in screen pixels of a rectangle anchored at the screen origin. A press is ignored only
    /// when both its x and y fall below this size. The zero default therefore lets every on-screen
    /// press through.
    /// </summary>
    public static Vector2 ms_JoystickArea = Vector2.zero;
    /// <summary>
    /// Pixels the pointer may drift from the press point. For example, a press at (100,100) with
    /// the pointer later at (108,107) is about 10.6 away, which disarms the tap.
    /// </summary>
    const float TapMove = 10f;
    public Action<Transform> m_OnClickCallback;
    public Action<Vector3> m_OnPointClickCallback;
    public Action<Transform, Vector3> m_OnUIClickCallback;
    public int[] m_LayerMasks;

    bool m_Pressed;
    Vector3 m_PressPos;

    public void Init()
    {
        m_Pressed = false;
        // Click tries the masks in array order. The default is one entry that tests both bits in a
        // single raycast.
        if (m_LayerMasks == null)
            m_LayerMasks = new int[] { (1 << 10) | (1 << 16) };
    }

    public void Final()
    {
        m_Pressed = false;
    }

    public void Update()
    {
        bool down, up;
        Vector3 pos;
        if (Input.touchCount > 0)
        {
            Touch t = Input.GetTouch(0);
            down = t.phase == TouchPhase.Began;
            up = t.phase == TouchPhase.Ended;
            pos = t.position;
        }
        else
        {
            down = Input.GetMouseButtonDown(0);
            up = Input.GetMouseButtonUp(0);
            pos = Input.mousePosition;
        }
        if (down)
        {
            // The press is armed when the pointer lies outside the joystick rectangle on either
            // axis.
            m_Pressed = pos.x >= ms_JoystickArea.x || pos.y >= ms_JoystickArea.y;
            m_PressPos = pos;
        }
        else if (m_Pressed && (pos - m_PressPos).magnitude > TapMove)
        {
            m_Pressed = false;
        }
        // The drift test above also runs on the release frame, so a release that moved too far on
        // its last frame is dropped.
        if (up && m_Pressed)
        {
            m_Pressed = false;
            Click(pos);
        }
    }

    void Click(Vector3 pos)
    {
        RaycastHit hit;
        UICamera ui = UICamera.eventHandler;
        if (ui != null)
        {
            Camera uiCam = ui.GetComponent<Camera>();
            // Uses NGUI's rangeDistance when it is positive; otherwise the UI camera's clip depth.
            float dist = ui.rangeDistance > 0f ? ui.rangeDistance : uiCam.farClipPlane - uiCam.nearClipPlane;
            // Only layers that the UI camera draws and that NGUI accepts as event receivers count.
            // A hit returns even when no UI callback is set, so the world never sees that tap.
            if (Physics.Raycast(uiCam.ScreenPointToRay(pos), out hit, dist, uiCam.cullingMask & ui.eventReceiverMask))
            {
                if (m_OnUIClickCallback != null) m_OnUIClickCallback(hit.transform, pos);
                return;
            }
        }
        Camera cam = Camera.main;
        if (cam == null)
            return;
        Ray ray = cam.ScreenPointToRay(pos);
        for (int i = 0; i < m_LayerMasks.Length; ++i)
        {
            if (Physics.Raycast(ray, out hit, cam.farClipPlane, m_LayerMasks[i]))
            {
                if (m_OnClickCallback != null) m_OnClickCallback(hit.transform);
                return;
            }
        }
        float enter;
        // The point callback fires only when the ray meets the plane; enter is the distance along
        // the ray.
        if (InputManager.instance.HitPlane.Raycast(ray, out enter) && m_OnPointClickCallback != null)
            m_OnPointClickCallback(ray.GetPoint(enter));
    }
}
