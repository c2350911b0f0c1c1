// Stand-in for NGUI's TypewriterEffect (Tasharen's NGUI add-on, which cannot be had), with the game fork's
// Finish(bool): reveals the label's text charsPerSecond characters at a time ([...] markup at once).
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class TypewriterEffect : MonoBehaviour
{
    public int charsPerSecond = 20;
    [System.NonSerialized] UILabel mLabel;
    [System.NonSerialized] string mFullText = "";
    [System.NonSerialized] int mOffset;
    [System.NonSerialized] float mNext;
    [System.NonSerialized] bool mActive;

    public bool isActive { get { return mActive; } }

    public void ResetToBeginning()
    {
        mLabel = GetComponent<UILabel>();
        if (!mActive) mFullText = mLabel.text;
        mOffset = 0; mNext = 0f; mActive = true;
        mLabel.text = "";
    }

    // showAll: leave the whole text on the label (else it stays as far as it was typed).
    public void Finish(bool showAll)
    {
        if (!mActive) return;
        mActive = false;
        if (showAll) mLabel.text = mFullText;
    }

    void Update()
    {
        if (!mActive) return;
        mNext += Time.deltaTime * Mathf.Max(1, charsPerSecond);
        while (mNext >= 1f && mOffset < mFullText.Length)
        {
            mNext -= 1f;
            int end = mFullText[mOffset] == '[' ? mFullText.IndexOf(']', mOffset) : -1;
            mOffset = end > mOffset ? end + 1 : mOffset + 1;
        }
        mLabel.text = mFullText.Substring(0, mOffset);
        if (mOffset >= mFullText.Length) mActive = false;
    }
}
