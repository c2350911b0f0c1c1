// Stand-in for NGUI's UIRoot (Tasharen's NGUI add-on, which cannot be had): scales the UI so that one unit is one pixel
// of a screen manualHeight pixels high under an orthographic camera of size 1.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public static List<UIRoot> list = new List<UIRoot>();
    public int manualHeight = 720;

    public int activeHeight { get { return manualHeight; } }
    public float pixelSizeAdjustment { get { return (float)activeHeight / Mathf.Max(1, Screen.height); } }

    public static float GetPixelSizeAdjustment(GameObject go)
    {
        UIRoot root = NGUITools.FindInParents<UIRoot>(go);
        return root != null ? root.pixelSizeAdjustment : 1f;
    }

    void OnEnable() { list.Add(this); }
    void OnDisable() { list.Remove(this); }
    void Start() { Update(); }

    void Update()
    {
        float s = 2f / activeHeight;
        if (transform.localScale.x != s) transform.localScale = new Vector3(s, s, s);
    }
}
