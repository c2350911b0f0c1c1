// Stand-in for NGUI's UIGrid (Tasharen's NGUI add-on, which cannot be had), with the game fork's animateSmoothlyFromOrign:
// Reposition lays the active children out in rows of maxPerLine cells (0: one row), left to right, cellWidth by
// cellHeight, then runs onReposition. animateSmoothly springs the children to their cells (from the grid's origin with
// animateSmoothlyFromOrign) instead of placing them at once.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public delegate void OnReposition();

    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public int maxPerLine;
    public bool animateSmoothly;
    public bool animateSmoothlyFromOrign;
    public OnReposition onReposition;
    [System.NonSerialized] readonly Dictionary<Transform, Vector3> mMoves = new Dictionary<Transform, Vector3>();

    public void Reposition()
    {
        int n = 0;
        Transform t = transform;
        mMoves.Clear();
        for (int i = 0; i < t.childCount; ++i)
        {
            Transform c = t.GetChild(i);
            if (!c.gameObject.activeSelf) continue;
            int x = maxPerLine > 0 ? n % maxPerLine : n, y = maxPerLine > 0 ? n / maxPerLine : 0;
            Vector3 pos = new Vector3(cellWidth * x, -cellHeight * y, c.localPosition.z);
            if (!animateSmoothly) c.localPosition = pos;
            else
            {
                if (animateSmoothlyFromOrign) c.localPosition = new Vector3(0f, 0f, pos.z);
                mMoves[c] = pos;
            }
            ++n;
        }
        if (onReposition != null) onReposition();
    }

    void Update()
    {
        if (mMoves.Count == 0) return;
        float k = 1f - Mathf.Exp(-15f * Time.deltaTime);
        foreach (Transform c in new List<Transform>(mMoves.Keys))
        {
            Vector3 to = mMoves[c];
            if (c == null) { mMoves.Remove(c); continue; }
            Vector3 p = Vector3.Lerp(c.localPosition, to, k);
            if ((p - to).sqrMagnitude < 0.01f) { p = to; mMoves.Remove(c); }
            c.localPosition = p;
        }
    }
}
