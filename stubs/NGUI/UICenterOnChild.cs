// Stand-in for NGUI's UICenterOnChild (Tasharen's NGUI add-on, which cannot be had): springs the panel above so that a
// child (or the child nearest the clip region's centre) sits at that centre, along the axes its scroll view moves on.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
    public float springStrength = 8f;
    public SpringPanel.OnFinished onFinished;
    [System.NonSerialized] GameObject mCenteredObject;

    public GameObject centeredObject { get { return mCenteredObject; } }

    public void Recenter()
    {
        UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
        Vector3[] c = panel.worldCorners;
        Vector3 center = (c[0] + c[2]) * 0.5f;
        Transform closest = null;
        float min = float.MaxValue;
        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform t = transform.GetChild(i);
            float d = (t.position - center).sqrMagnitude;
            if (t.gameObject.activeInHierarchy && d < min) { min = d; closest = t; }
        }
        if (closest != null) CenterOn(closest);
    }

    public void CenterOn(Transform target)
    {
        UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
        Transform pt = panel.transform;
        Vector3[] c = panel.worldCorners;
        Vector3 offset = pt.InverseTransformPoint(target.position) - pt.InverseTransformPoint((c[0] + c[2]) * 0.5f);
        UIScrollView sv = panel.GetComponent<UIScrollView>();
        if (sv != null && !sv.canMoveHorizontally) offset.x = 0f;
        if (sv != null && !sv.canMoveVertically) offset.y = 0f;
        offset.z = 0f;
        mCenteredObject = target.gameObject;
        SpringPanel.Begin(panel.gameObject, pt.localPosition - offset, springStrength).onFinished = onFinished;
    }
}
