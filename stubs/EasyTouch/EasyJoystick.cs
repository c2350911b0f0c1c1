// Stand-in for EasyJoystick (part of Hedgehog Team's EasyTouch add-on, which cannot be had), in the game's modified form:
// parameterless touch start/up events, On_JoystickGUI(zone, touch) and a settable areaRect. A dynamic joystick: a finger
// that begins in its area (areaRect in screen pixels when set, else the part of the screen `area` names) sets its centre;
// the finger's offset over zoneRadius, at most 1 long, is the axis, sent each frame while it is not zero.
using System.Collections.Generic;
using UnityEngine;

public class MovingJoystick
{
    public Vector2 joystickAxis;
}

public class EasyJoystick : MonoBehaviour
{
    public enum InteractionType { Direct, EventNotification }
    public enum DynamicArea { FullScreen, Left, Right, Top, Bottom, TopLeft, TopRight, BottomLeft, BottomRight }
    public delegate void JoystickMoveHandler(MovingJoystick move);
    public delegate void JoystickTouchHandler();
    public delegate void JoystickGUIHandler(Rect zone, Rect touch);
    public static event JoystickMoveHandler On_JoystickMove, On_JoystickMoveEnd;
    public static event JoystickTouchHandler On_JoystickTouchStart, On_JoystickTouchUp;
    public static event JoystickGUIHandler On_JoystickGUI;

    // the parts of the screen, as fractions of it, in DynamicArea's order
    static readonly Rect[] ms_Areas = { new Rect(0, 0, 1, 1), new Rect(0, 0, .5f, 1), new Rect(.5f, 0, .5f, 1), new Rect(0, .5f, 1, .5f),
        new Rect(0, 0, 1, .5f), new Rect(0, .5f, .5f, .5f), new Rect(.5f, .5f, .5f, .5f), new Rect(0, 0, .5f, .5f), new Rect(.5f, 0, .5f, .5f) };
    static readonly List<EasyJoystick> ms_Enabled = new List<EasyJoystick>();
    const int NoFinger = -1;

    public InteractionType interaction = InteractionType.Direct;
    public bool DynamicJoystick;
    public DynamicArea area = DynamicArea.FullScreen;
    public Rect areaRect;
    public float zoneRadius = 100f;
    public float touchSize = 40f;

    int m_Finger = NoFinger;
    Vector2 m_Center;
    MovingJoystick m_Move = new MovingJoystick();

    void OnEnable() { ms_Enabled.Add(this); }
    void OnDisable() { ms_Enabled.Remove(this); m_Finger = NoFinger; }

    Rect Area()
    {
        if (areaRect.width > 0 && areaRect.height > 0) return areaRect;
        Rect f = ms_Areas[(int)area];
        return new Rect(f.x * Screen.width, f.y * Screen.height, f.width * Screen.width, f.height * Screen.height);
    }

    bool Free(Touch t) { return m_Finger == t.fingerId || m_Finger == NoFinger && t.phase == TouchPhase.Began && Area().Contains(t.position); }

    // is the finger an enabled joystick's?
    internal static bool Takes(Touch t) { return ms_Enabled.Exists(j => j.Free(t)); }

    void Update()
    {
        foreach (Touch t in EasyTouch.Touches())
        {
            if (!Free(t)) continue;
            // Only EventNotification raises the move and touch events. Direct mode here only
            // updates joystickAxis and moves nothing, unlike EasyJoystick, which in Direct mode
            // drives the transforms assigned to it.
            bool events = interaction == InteractionType.EventNotification;
            if (m_Finger == NoFinger)
            {
                m_Finger = t.fingerId;
                m_Center = t.position;
                m_Move.joystickAxis = Vector2.zero;
                if (events && On_JoystickTouchStart != null) On_JoystickTouchStart();
            }
            if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
            {
                m_Finger = NoFinger;
                if (events && m_Move.joystickAxis != Vector2.zero && On_JoystickMoveEnd != null) On_JoystickMoveEnd(m_Move);
                if (events && On_JoystickTouchUp != null) On_JoystickTouchUp();
                return;
            }
            Vector2 axis = Vector2.ClampMagnitude((t.position - m_Center) / zoneRadius, 1f);
            if (events && axis == Vector2.zero && m_Move.joystickAxis != Vector2.zero && On_JoystickMoveEnd != null) On_JoystickMoveEnd(m_Move);
            m_Move.joystickAxis = axis;
            if (events && axis != Vector2.zero && On_JoystickMove != null) On_JoystickMove(m_Move);
            if (On_JoystickGUI != null)
                On_JoystickGUI(new Rect(m_Center.x - zoneRadius, m_Center.y - zoneRadius, zoneRadius * 2, zoneRadius * 2),
                    new Rect(m_Center.x + axis.x * zoneRadius - touchSize / 2, m_Center.y + axis.y * zoneRadius - touchSize / 2, touchSize, touchSize));
            return;
        }
    }
}
