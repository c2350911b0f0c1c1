// Stand-in for NGUI's UIGrid (Tasharen's NGUI add-on, which cannot be had), as far as the basic widgets and the start
// screen reach it: Reposition lays the active children out in rows of maxPerLine cells (0: one row), left to right.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public int maxPerLine;

    public void Reposition()
    {
        int n = 0;
        Transform t = transform;
        for (int i = 0; i < t.childCount; ++i)
        {
            Transform c = t.GetChild(i);
            if (!c.gameObject.activeSelf) continue;
            int x = maxPerLine > 0 ? n % maxPerLine : n, y = maxPerLine > 0 ? n / maxPerLine : 0;
            c.localPosition = new Vector3(cellWidth * x, -cellHeight * y, c.localPosition.z);
            ++n;
        }
    }
}
