// Stand-in for NGUI's UIButtonColor and UIButton (Tasharen's NGUI add-on, which cannot be had): hover/press/disable
// states tint the target widget and swap its sprite; a click runs the onClick delegates.
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : UIWidgetContainer
{
    public enum State { Normal, Hover, Pressed, Disabled }

    public GameObject tweenTarget;
    public Color hover = new Color(0.88f, 0.78f, 0.59f, 1f);
    public Color pressed = new Color(0.72f, 0.64f, 0.48f, 1f);
    public Color disabledColor = Color.grey;
    [System.NonSerialized] protected UIWidget mWidget;
    [System.NonSerialized] protected Color mDefaultColor;
    [System.NonSerialized] bool mInitDone;

    public virtual bool isEnabled { get { return enabled; } set { enabled = value; } }

    public virtual void SetState(State state)
    {
        if (!mInitDone)
        {
            mInitDone = true;
            if (tweenTarget == null) tweenTarget = gameObject;
            mWidget = tweenTarget.GetComponent<UIWidget>();
            if (mWidget != null) mDefaultColor = mWidget.color;
        }
        // The colour for a state is set at once here, while NGUI's UIButtonColor fades to it with
        // a tween over its duration.
        if (mWidget != null)
            mWidget.color = state == State.Hover ? hover : state == State.Pressed ? pressed : state == State.Disabled ? disabledColor : mDefaultColor;
    }

    protected virtual void OnHover(bool isOver) { if (isEnabled) SetState(isOver ? State.Hover : State.Normal); }
    protected virtual void OnPress(bool isPressed) { if (isEnabled) SetState(isPressed ? State.Pressed : State.Normal); }
}

public class UIButton : UIButtonColor
{
    public static UIButton current;
    public List<EventDelegate> onClick = new List<EventDelegate>();
    public string normalSprite, hoverSprite, pressedSprite;

    public override bool isEnabled
    {
        // With no collider this stub counts the button as enabled, while NGUI's UIButton then
        // reports it as disabled.
        get { Collider c = GetComponent<Collider>(); return enabled && (c == null || c.enabled); }
        set
        {
            Collider c = GetComponent<Collider>();
            if (c != null) c.enabled = value; else enabled = value;
            SetState(value ? State.Normal : State.Disabled);
        }
    }

    public override void SetState(State state)
    {
        base.SetState(state);
        UISprite sp = mWidget as UISprite;
        string n = state == State.Hover ? hoverSprite : state == State.Pressed ? pressedSprite : normalSprite;
        if (sp != null && !string.IsNullOrEmpty(n)) sp.spriteName = n;
    }

    protected virtual void OnClick()
    {
        if (current != null || !isEnabled) return;
        current = this;
        EventDelegate.Execute(onClick);
        current = null;
    }
}
