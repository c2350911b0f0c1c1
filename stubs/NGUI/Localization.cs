// Stand-in for NGUI's Localization as LanguageSelection uses it: the known languages are the columns after KEY in the
// first line of the Resources text asset "Localization" (NGUI's CSV); the chosen one is kept in PlayerPrefs "Language".
using UnityEngine;

public static class Localization
{
    public static string[] knownLanguages
    {
        get
        {
            TextAsset csv = Resources.Load<TextAsset>("Localization");
            if (csv == null) return null;
            string[] header = csv.text.Split('\n')[0].Trim().Split(',');
            string[] languages = new string[header.Length - 1];
            System.Array.Copy(header, 1, languages, 0, languages.Length);
            return languages;
        }
    }

    public static string language
    {
        get { return PlayerPrefs.GetString("Language", "English"); }
        set { PlayerPrefs.SetString("Language", value); }
    }
}
