using UnityEngine;

#if !UNITY_3_5
[AddComponentMenu("NGUI/Interaction/Widget Container")]
#endif
public class UIWidgetContainer : MonoBehaviour
{
}
