// Stand-in for NGUI's UIInput (Tasharen's NGUI add-on, which cannot be had): a pressed input is selected and takes the
// characters typed in a frame (Input.inputString: backspace deletes, return ends the edit); value changes run onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public static UIInput current, selection;
    public UILabel label;
    public int characterLimit;
    public bool selectAllTextOnFocus = true;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] string mValue = "";
    [System.NonSerialized] bool mSelectAll;

    public string value
    {
        get { return mValue; }
        set
        {
            if (value == null) value = "";
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (mValue == value) return;
            mValue = value;
            if (label != null) label.text = value;
            if (current != null) return;
            current = this;
            EventDelegate.Execute(onChange);
            current = null;
        }
    }

    public bool isSelected
    {
        get { return selection == this; }
        set
        {
            if (value && selection != this) { selection = this; mSelectAll = selectAllTextOnFocus; }
            else if (!value && selection == this) selection = null;
        }
    }

    void Awake() { if (label == null) label = GetComponentInChildren<UILabel>(); }
    void OnPress(bool isPressed) { if (isPressed) isSelected = true; }
    void OnDisable() { isSelected = false; }

    void Update()
    {
        string typed = isSelected ? Input.inputString : null;
        if (string.IsNullOrEmpty(typed)) return;
        string v = mSelectAll ? "" : mValue;
        mSelectAll = false;
        // Return here only ends the selection, while NGUI's UIInput also runs its onSubmit
        // delegates, which this stub does not have.
        foreach (char c in typed)
        {
            if (c == '\b') { if (v.Length > 0) v = v.Substring(0, v.Length - 1); }
            else if (c == '\n' || c == '\r') { isSelected = false; break; }
            else if (c >= ' ') v += c;
        }
        value = v;
    }
}
