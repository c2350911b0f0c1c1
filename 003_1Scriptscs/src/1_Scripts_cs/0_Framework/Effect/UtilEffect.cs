/*
 * Sets a GameObject's layer, and with recursive also every descendant, depth first through the
 * transform children.
 */
using UnityEngine;

public static partial class Util
{
    public static void SetLayer(GameObject go, int layer, bool recursive = false)
    {
        go.layer = layer;
        if (recursive)
            for (int i = 0; i < go.transform.childCount; i++)
                SetLayer(go.transform.GetChild(i).gameObject, layer, true);
    }
}
