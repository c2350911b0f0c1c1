// Stand-in for NGUI's UILabel and NGUIText (Tasharen's NGUI add-on, which cannot be had): text and font settings as
// state; [url=...] links are found by position with a fixed glyph size (half the font size wide, a font size high).
using UnityEngine;

public static class NGUIText
{
    public enum Alignment { Automatic, Left, Center, Right, Justified }
}

public class UILabel : UIWidget
{
    public enum Effect { None, Shadow, Outline, Outline8 }
    public static bool mUseBatchFill;

    [SerializeField] string mText = "";
    public Font trueTypeFont;
    public int fontSize = 16;
    public FontStyle fontStyle;
    public NGUIText.Alignment alignment;
    public Effect effectStyle;
    public Color effectColor = Color.black;
    public Vector2 effectDistance = Vector2.one;
    public bool applyGradient;
    public Color gradientTop = Color.white;
    public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);
    [System.NonSerialized] public bool emojiShown;

    public string text
    {
        get { return mText; }
        set { if (value == null) value = ""; if (mText != value) { mText = value; mChanged = true; } }
    }

    public void ShowEmojiLabel() { emojiShown = true; mChanged = true; }

    public string GetUrlAtPosition(Vector3 worldPos)
    {
        Vector3 p = transform.InverseTransformPoint(worldPos);
        int line = Mathf.FloorToInt((mHeight * 0.5f - p.y) / fontSize);
        int col = Mathf.FloorToInt((p.x + mWidth * 0.5f) / (fontSize * 0.5f));
        string url = null;
        for (int i = 0, l = 0, c = 0; i < mText.Length; ++i)
        {
            char ch = mText[i];
            int end = ch == '[' ? mText.IndexOf(']', i) : -1;
            if (end > i)
            {
                string tag = mText.Substring(i + 1, end - i - 1);
                if (tag.StartsWith("url=")) url = tag.Substring(4);
                else if (tag == "/url") url = null;
                i = end;
            }
            else if (ch == '\n') { ++l; c = 0; }
            else if (l == line && c++ == col) return url;
        }
        return null;
    }
}
