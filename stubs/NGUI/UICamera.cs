// Stand-in for NGUI's UICamera (Tasharen's NGUI add-on, which cannot be had): the first enabled one turns the Unity
// mouse (Input) into NGUI's messages to the collider under it (highest widget depth first): OnHover, OnPress,
// OnDragStart/OnDrag/OnDragEnd, OnClick; Notify sends one such message.
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
    static List<UICamera> list = new List<UICamera>();
    public static Camera currentCamera;
    public static UICamera current;
    public static RaycastHit lastHit;
    public static GameObject hoveredObject;
    public LayerMask eventReceiverMask = -1;
    public float rangeDistance = -1f;
    const float dragThreshold = 4f;
    [System.NonSerialized] GameObject mPressed;
    [System.NonSerialized] Vector3 mPressPos, mLastPos;
    [System.NonSerialized] bool mDragging;

    public static UICamera eventHandler { get { return list.Count > 0 ? list[0] : null; } }
    public static Camera mainCamera { get { UICamera h = eventHandler; return h != null ? h.GetComponent<Camera>() : null; } }

    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go != null && go.activeInHierarchy) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }

    void OnEnable() { list.Add(this); }
    void OnDisable() { list.Remove(this); }

    GameObject Raycast(Vector3 screenPos)
    {
        Camera cam = GetComponent<Camera>();
        float dist = rangeDistance > 0f ? rangeDistance : cam.farClipPlane - cam.nearClipPlane;
        GameObject best = null;
        int bestDepth = int.MinValue;
        foreach (RaycastHit hit in Physics.RaycastAll(cam.ScreenPointToRay(screenPos), dist, cam.cullingMask & eventReceiverMask))
        {
            UIWidget w = hit.collider.GetComponent<UIWidget>();
            int d = w == null ? 0 : w.depth + (w.panel != null ? w.panel.depth * 1000 : 0);
            if (best == null || d > bestDepth) { best = hit.collider.gameObject; bestDepth = d; lastHit = hit; }
        }
        return best;
    }

    void Update()
    {
        if (eventHandler != this) return;
        current = this;
        currentCamera = GetComponent<Camera>();
        // Only the mouse and its left button are read here, while NGUI's UICamera also handles
        // touches, the other buttons and keys.
        Vector3 pos = Input.mousePosition;
        if (mPressed == null)
        {
            GameObject over = Raycast(pos);
            if (over != hoveredObject) { Notify(hoveredObject, "OnHover", false); hoveredObject = over; Notify(over, "OnHover", true); }
        }
        if (Input.GetMouseButtonDown(0))
        {
            mPressed = hoveredObject = Raycast(pos);
            mPressPos = mLastPos = pos;
            mDragging = false;
            Notify(mPressed, "OnPress", true);
        }
        else if (mPressed != null && Input.GetMouseButton(0) && pos != mLastPos)
        {
            if (!mDragging && (pos - mPressPos).magnitude > dragThreshold) { mDragging = true; Notify(mPressed, "OnDragStart", null); }
            if (mDragging) Notify(mPressed, "OnDrag", (Vector2)(pos - mLastPos));
            mLastPos = pos;
        }
        if (mPressed != null && Input.GetMouseButtonUp(0))
        {
            GameObject go = mPressed;
            mPressed = null;
            // No OnDrop follows a drag in this stub, while NGUI sends OnDrop to the object under
            // the pointer when a drag ends.
            if (mDragging) Notify(go, "OnDragEnd", null);
            Notify(go, "OnPress", false);
            if (!mDragging && Raycast(pos) == go) Notify(go, "OnClick", null);
        }
        current = null;
    }
}
