// Stand-in for NGUI's UIToggle and UIToggledObjects (Tasharen's NGUI add-on, which cannot be had): a click flips the
// toggle (one per group stays on), its check sprite shows the state and onChange runs; toggled objects follow it.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
    static List<UIToggle> list = new List<UIToggle>();
    public static UIToggle current;
    public int group;
    public UIWidget activeSprite;
    public bool startsActive;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [System.NonSerialized] bool mIsActive;
    [System.NonSerialized] bool mStarted;

    public bool value
    {
        get { return mStarted ? mIsActive : startsActive; }
        set { if (mStarted) Set(value); else startsActive = value; }
    }

    void OnEnable() { list.Add(this); }
    void OnDisable() { list.Remove(this); }

    void Start()
    {
        mStarted = true;
        mIsActive = !startsActive;
        Set(startsActive);
    }

    void OnClick() { if (enabled && (group == 0 || !mIsActive)) value = !value; }

    void Set(bool state)
    {
        if (mIsActive == state) return;
        if (state && group != 0)
            foreach (UIToggle t in list.ToArray()) if (t != this && t.group == group) t.Set(false);
        mIsActive = state;
        // The check sprite's alpha jumps at once here, while NGUI's UIToggle fades it with a tween
        // unless instantTween is set.
        if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
        UIToggle prev = current;
        current = this;
        EventDelegate.Execute(onChange);
        current = prev;
    }
}

public class UIToggledObjects : MonoBehaviour
{
    public List<GameObject> activate = new List<GameObject>();
    public List<GameObject> deactivate = new List<GameObject>();

    void Awake() { UIToggle t = GetComponent<UIToggle>(); if (t != null) EventDelegate.Add(t.onChange, Toggle); }

    public void Toggle()
    {
        bool on = UIToggle.current.value;
        foreach (GameObject go in activate) if (go != null) go.SetActive(on);
        foreach (GameObject go in deactivate) if (go != null) go.SetActive(!on);
    }
}
