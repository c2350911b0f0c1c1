// Stand-in for NGUI's UIProgressBar and UISlider (Tasharen's NGUI add-on, which cannot be had): a 0..1 value shown as
// the foreground sprite's fill; changes run onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
    public static UIProgressBar current;
    public UIWidget foregroundWidget;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] protected float mValue = 1f;

    public float value
    {
        get { return mValue; }
        set
        {
            value = Mathf.Clamp01(value);
            if (mValue == value) return;
            mValue = value;
            ForceUpdate();
            if (current != null) return;
            current = this;
            EventDelegate.Execute(onChange);
            current = null;
        }
    }

    public float alpha
    {
        get { return foregroundWidget != null ? foregroundWidget.alpha : 1f; }
        set { if (foregroundWidget != null) foregroundWidget.alpha = value; }
    }

    protected virtual void Start() { ForceUpdate(); }

    public void ForceUpdate()
    {
        UIBasicSprite s = foregroundWidget as UIBasicSprite;
        if (s != null) s.fillAmount = mValue;
    }
}

public class UISlider : UIProgressBar
{
}
