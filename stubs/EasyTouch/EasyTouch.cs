// Stand-in for EasyTouch (Hedgehog Team's touch gesture add-on, which cannot be had): the gestures the game subscribes
// to, read from the Unity stand-in's Input (its touches, else the mouse as one finger): a tap, a swipe, a drag (a swipe
// that began on a pickable object), a pinch of two fingers. Fingers that begin in an EasyJoystick's area are its own;
// in NGUI mode fingers that begin on an NGUI collider are left to NGUI.
using System.Collections.Generic;
using UnityEngine;

public class Gesture
{
    public Vector2 position;
    public Vector2 deltaPosition;
    public float deltaPinch;
    public GameObject pickObject;

    public bool IsInRect(Rect rect, bool guiRect = false)
    {
        if (guiRect) rect = new Rect(rect.x, Screen.height - rect.y - rect.height, rect.width, rect.height);
        return rect.Contains(position);
    }
}

public class EasyTouch : MonoBehaviour
{
    public delegate void GestureHandler(Gesture gesture);
    public static event GestureHandler On_SimpleTap, On_SwipeStart, On_Swipe, On_SwipeEnd, On_DragStart, On_Drag, On_DragEnd, On_PinchIn, On_PinchOut;
    public static EasyTouch instance;

    public bool enabledNGuiMode;
    public bool autoSelect;
    public int pickableLayers = 1;
    public bool enable2FingersGesture = true;
    public float minSwipeLength = 10f;

    class Finger { public Vector2 start, last, pos; public GameObject pick; public bool own, moving, pinched, end; }
    readonly Dictionary<int, Finger> m_Fingers = new Dictionary<int, Finger>();
    float m_PinchDistance = -1f;

    static int ms_Frame = -1;
    static Vector2 ms_LastMouse;
    static readonly List<Touch> ms_Touches = new List<Touch>();

    public static void SetEnable2FingersGesture(bool enable)
    {
        if (instance != null) instance.enable2FingersGesture = enable;
    }

    // this frame's fingers: the host's touches, else the mouse's left button as finger 0
    internal static List<Touch> Touches()
    {
        if (ms_Frame == Time.frameCount) return ms_Touches;
        ms_Frame = Time.frameCount;
        ms_Touches.Clear();
        if (Input.touchCount > 0)
            ms_Touches.AddRange(Input.touches);
        else if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
            ms_Touches.Add(new Touch { position = Input.mousePosition, phase = Input.GetMouseButtonDown(0) ? TouchPhase.Began : Input.GetMouseButtonUp(0) ? TouchPhase.Ended : TouchPhase.Moved });
        return ms_Touches;
    }

    void OnEnable() { instance = this; }
    void OnDisable() { if (instance == this) instance = null; }

    void Update()
    {
        List<Finger> mine = new List<Finger>();
        foreach (Touch t in Touches())
        {
            Finger f;
            if (!m_Fingers.TryGetValue(t.fingerId, out f))
            {
                if (t.phase != TouchPhase.Began) continue;
                f = new Finger { start = t.position, last = t.position, own = !EasyJoystick.Takes(t) && !(enabledNGuiMode && OnNGui(t.position)) };
                if (f.own && autoSelect) f.pick = Pick(t.position);
                m_Fingers[t.fingerId] = f;
            }
            f.pos = t.position;
            f.end = t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled;
            if (f.end) m_Fingers.Remove(t.fingerId);
            if (f.own) mine.Add(f);
        }
        if (enable2FingersGesture && mine.Count == 2) Pinch(mine[0], mine[1]);
        else m_PinchDistance = -1f;
        foreach (Finger f in mine)
        {
            Gesture g = new Gesture { position = f.pos, deltaPosition = f.pos - f.last, pickObject = f.pick };
            f.last = f.pos;
            if (f.pinched) continue;
            if (!f.moving && !f.end && (f.pos - f.start).magnitude > minSwipeLength)
            {
                f.moving = true;
                Raise(f.pick != null ? On_DragStart : On_SwipeStart, g);
            }
            // A finger that never passes minSwipeLength counts as a simple tap here, however long
            // it is held. EasyTouch reports a held finger as a long tap instead.
            if (f.end)
                Raise(f.moving ? (f.pick != null ? On_DragEnd : On_SwipeEnd) : On_SimpleTap, g);
            else if (f.moving)
                Raise(f.pick != null ? On_Drag : On_Swipe, g);
        }
    }

    // two fingers: coming closer is a pinch in, going apart a pinch out
    void Pinch(Finger a, Finger b)
    {
        a.pinched = b.pinched = true;
        float d = (a.pos - b.pos).magnitude;
        if (m_PinchDistance >= 0f && d != m_PinchDistance)
        {
            Vector2 mid = (a.pos + b.pos) * 0.5f;
            Gesture g = new Gesture { position = mid, deltaPinch = Mathf.Abs(d - m_PinchDistance), pickObject = autoSelect ? Pick(mid) : null };
            Raise(d < m_PinchDistance ? On_PinchIn : On_PinchOut, g);
        }
        m_PinchDistance = d;
    }

    static void Raise(GestureHandler handler, Gesture g)
    {
        if (handler != null) handler(g);
    }

    // the nearest object of the pickable layers under the point, seen by the topmost camera that sees one
    GameObject Pick(Vector2 pos)
    {
        GameObject best = null;
        float depth = float.MinValue;
        RaycastHit hit;
        foreach (Camera cam in Camera.allCameras)
            if (cam.depth > depth && Physics.Raycast(cam.ScreenPointToRay(pos), out hit, cam.farClipPlane, cam.cullingMask & pickableLayers))
            {
                best = hit.collider.gameObject;
                depth = cam.depth;
            }
        return best;
    }

    static bool OnNGui(Vector2 pos)
    {
        UICamera ui = UICamera.eventHandler;
        if (ui == null) return false;
        Camera cam = ui.GetComponent<Camera>();
        return Physics.Raycast(cam.ScreenPointToRay(pos), ui.rangeDistance > 0f ? ui.rangeDistance : cam.farClipPlane, cam.cullingMask & ui.eventReceiverMask);
    }
}
