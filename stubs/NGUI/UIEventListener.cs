// Stand-in for NGUI's UIEventListener (Tasharen's NGUI add-on, which cannot be had): forwards the NGUI OnClick message
// of its object to a delegate.
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    /// <summary>
    /// Only onClick is forwarded here; NGUI's UIEventListener also has delegates for hover, press,
    /// drag and other events.
    /// </summary>
    public VoidDelegate onClick;

    void OnClick() { if (onClick != null) onClick(gameObject); }

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null) listener = go.AddComponent<UIEventListener>();
        return listener;
    }
}
