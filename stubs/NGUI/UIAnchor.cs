// Stand-in for NGUI's UIAnchor (Tasharen's NGUI add-on, which cannot be had): keeps its object at a side of the
// container's widget bounds, plus a pixel offset; runOnlyOnce stops after the first placement.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
    public enum Side { Center, Left, Right, Top, Bottom }
    public GameObject container;
    public Side side = Side.Center;
    public bool runOnlyOnce = true;
    public Vector2 pixelOffset;

    void Update()
    {
        if (container == null) return;
        Bounds b = NGUIMath.CalculateAbsoluteWidgetBounds(container.transform);
        Vector3 p = b.center;
        if (side == Side.Left) p.x = b.min.x; else if (side == Side.Right) p.x = b.max.x;
        else if (side == Side.Top) p.y = b.max.y; else if (side == Side.Bottom) p.y = b.min.y;
        p.z = transform.position.z;
        transform.position = p;
        transform.localPosition += new Vector3(pixelOffset.x, pixelOffset.y);
        if (runOnlyOnce) enabled = false;
    }
}
