// Stand-in for NGUI's UIPopupList (Tasharen's NGUI add-on, which cannot be had): the list's items and the chosen one
// (index is the game fork's); nothing pops up, a click chooses the next item; a new choice runs onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : UIWidgetContainer
{
    public static UIPopupList current;
    public List<string> items = new List<string>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] string mSelectedItem;

    public string value
    {
        get { return mSelectedItem; }
        set
        {
            if (mSelectedItem == value) return;
            mSelectedItem = value;
            UIPopupList prev = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = prev;
        }
    }

    public int index { get { return items.IndexOf(mSelectedItem); } }

    void OnClick() { if (items.Count > 0) value = items[(index + 1) % items.Count]; }
}
