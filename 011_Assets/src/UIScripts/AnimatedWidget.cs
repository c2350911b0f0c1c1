/*
 * Each late update, copies the float width and height onto this object's UIWidget as whole
 * numbers, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AnimatedWidget : MonoBehaviour
{
	public float width = 1f;
	public float height = 1f;

	UIWidget mWidget;

	void OnEnable()
	{
		mWidget = GetComponent<UIWidget>();
		LateUpdate();
	}

	void LateUpdate()
	{
		if (mWidget != null)
		{
			mWidget.width   = Mathf.RoundToInt(width);
			mWidget.height  = Mathf.RoundToInt(height);
		}
	}
}
