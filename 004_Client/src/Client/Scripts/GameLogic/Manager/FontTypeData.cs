using System.Collections.Generic;
using UnityEngine;

public enum FontType
{
    UnityFont,
}

// The label fonts the game sets up from Lua, by path: which font, its size, style and effect, and the spacing.
public static class FontTypeData
{
    public class FontData
    {
        public string m_Path;
        public FontType m_Family;
        public string m_FontName;
        public int m_FontSize;
        public FontStyle m_FontStyle;
        public UILabel.Effect m_EffectStyle;
        public Vector2 m_EffectDistance;
        public int m_SpacingX;
        public int m_SpacingY;

        public FontData(string path)
        {
            m_Path = path;
        }
    }

    private static readonly Dictionary<string, FontData> ms_Fonts = new Dictionary<string, FontData>();

    public static void SetFontData(string path, FontData data)
    {
        ms_Fonts[path] = data;
    }
}

// imported by CALTENOManager and CALTENOState; none of the types they use live in it
namespace Engine.Hotfix { }
