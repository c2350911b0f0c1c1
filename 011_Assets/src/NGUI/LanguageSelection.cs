/*
 * Fills the attached popup list with Localization.knownLanguages and selects the current language
 * on Awake; from Start on, picking an entry sets Localization.language.
 */
using UnityEngine;
using Engine.CALTENO;

/// <summary>
/// Simple script that lists the valid languages inside a popup list.
/// </summary>
[AddComponentMenu("NGUI/Interaction/Language Selection")]
[RequireComponent(typeof(UIPopupList))]
public class LanguageSelection : MonoBehaviour
{
	UIPopupList mList;

	void Awake ()
	{
		mList = GetComponent<UIPopupList>();
		Refresh();
	}

	void Start ()
	{
		EventDelegate.Add(mList.onChange, delegate()
		{
			// UIPopupList.current is the list raising onChange.
			Localization.language = UIPopupList.current.value;
		});
	}

	public void Refresh ()
	{
		// With no known languages, the existing items are left as they are.
		if (mList != null && Localization.knownLanguages != null)
		{
			mList.items.Clear();
			for (int i = 0, imax = Localization.knownLanguages.Length; i < imax; ++i)
				mList.items.Add(Localization.knownLanguages[i]);
			mList.value = Localization.language;
		}
	}
}
