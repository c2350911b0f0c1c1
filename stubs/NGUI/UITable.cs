// Stand-in for NGUI's UITable (Tasharen's NGUI add-on, which cannot be had): Reposition lays the active children out
// in rows of `columns` cells (0: one row) from the top left, each column as wide and each row as high as its largest
// child's widget bounds, with `padding` around every cell.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
    public int columns;
    public Vector2 padding = Vector2.zero;

    public void Reposition()
    {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < transform.childCount; ++i)
            if (transform.GetChild(i).gameObject.activeSelf) list.Add(transform.GetChild(i));
        int cols = columns > 0 ? columns : Mathf.Max(1, list.Count);
        Bounds[] bounds = new Bounds[list.Count];
        float[] widths = new float[cols], heights = new float[(list.Count + cols - 1) / cols];
        for (int i = 0; i < list.Count; ++i)
        {
            bounds[i] = NGUIMath.CalculateRelativeWidgetBounds(list[i], false);
            widths[i % cols] = Mathf.Max(widths[i % cols], bounds[i].size.x);
            heights[i / cols] = Mathf.Max(heights[i / cols], bounds[i].size.y);
        }
        float x = 0f, y = 0f;
        for (int i = 0; i < list.Count; ++i)
        {
            list[i].localPosition = new Vector3(x + padding.x - bounds[i].min.x, -(y + padding.y) - bounds[i].max.y, list[i].localPosition.z);
            x += widths[i % cols] + padding.x * 2f;
            if (i % cols == cols - 1) { x = 0f; y += heights[i / cols] + padding.y * 2f; }
        }
    }
}
