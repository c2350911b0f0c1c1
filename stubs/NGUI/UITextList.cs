// Stand-in for NGUI's UITextList (Tasharen's NGUI add-on, which cannot be had): keeps the last paragraphHistory lines
// added and shows on its label the newest ones that fit the label's height (one font size a line).
using System.Collections.Generic;
using UnityEngine;

public class UITextList : MonoBehaviour
{
    public UILabel textLabel;
    public int paragraphHistory = 100;
    [System.NonSerialized] readonly List<string> mParagraphs = new List<string>();

    public void Add(string text)
    {
        mParagraphs.Add(text);
        if (mParagraphs.Count > paragraphHistory) mParagraphs.RemoveAt(0);
        Rebuild();
    }

    public void Clear()
    {
        mParagraphs.Clear();
        Rebuild();
    }

    void Rebuild()
    {
        int lines = Mathf.Max(1, textLabel.height / Mathf.Max(1, textLabel.fontSize));
        int first = Mathf.Max(0, mParagraphs.Count - lines);
        textLabel.text = string.Join("\n", mParagraphs.GetRange(first, mParagraphs.Count - first));
    }
}
