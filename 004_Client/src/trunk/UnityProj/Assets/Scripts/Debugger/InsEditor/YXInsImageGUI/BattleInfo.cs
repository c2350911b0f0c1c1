/*
 * Debug panel that lists the characters of the blue or red camp and shows the selected character's
 * HP, MP and every value in EAttributeType. All data comes from Lua through the nested
 * BattleAdapter, which is created lazily. OnDraw initialises on its first call and refetches both
 * camp arrays on every draw. The camp buttons point showCapms at one of the two arrays, and
 * clicking a character button stores that entity id in showChar, which the detail rows then read.
 * The value -1 marks an empty slot or no selection.
 */
using System;
using UnityEngine;

class BattleInfo : ConsoleNode
{
    #region SomeFun
    /// <summary>
    /// Lazily created singleton that wraps each Lua query and substitutes defaults for missing
    /// data.
    /// </summary>
    private class BattleAdapter
    {
        public static string ms_EmptyName = "--无--";
        public static string ms_EmptyBattleName = "--无--";

        private static BattleAdapter m_Instance = null;

        public static BattleAdapter Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = new BattleAdapter();
                }
                return m_Instance;
            }
        }

        // 获取空名称
        public string GetEmptyName()
        {
            return ms_EmptyName;
        }

        public string GetCharNameByEntityID(int id)
        {
            // Turns an entity id into a type id and then resolves the name for that type id.
            int TypeID = GetEntityTypeID(id);

            return GetCharName(TypeID);
        }

        public string GetCharName(int id)
        {
            string re = LuaSingleton<LuaCommandManager>.Instance.Call_GetEntityName(id);
            // A null or empty name becomes the placeholder, and OnDraw hides any character whose
            // name equals that same literal.
            if(re != null && re != "")
                return re;
            return GetEmptyName();
        }

        public int GetEntityTypeID(int id)
        {
            int re = LuaSingleton<LuaCommandManager>.Instance.Call_GetEntityTypeID(id);
            return re;
        }

        public int [] GetBattleCharIDs(Game.Common.ECamps camp)
        {

            return LuaSingleton<LuaCommandManager>.Instance.Call_GetEntityIdsByCamp((int)camp);
        }

        public int GetCharacterAttr(int charID,int attrID)
        {
            // -1 means no character, so 0 is returned without calling Lua; GetCharacterHP and
            // GetCharacterMP follow the same rule.
            if (charID == -1)
                return 0;
            return LuaSingleton<LuaCommandManager>.Instance.Call_GetEntityAttribute(charID, attrID);
        }

        public int GetCharacterHP(int charID)
        {
            if(charID == -1)
                return 0;
            return LuaSingleton<LuaCommandManager>.Instance.Call_GetEntityHP(charID);
        }

        public int GetCharacterMP(int charID)
        {
            if(charID == -1)
                return 0;
            return LuaSingleton<LuaCommandManager>.Instance.Call_GetEntityMP(charID);
        }
        public bool IsBattleRunning()
        {
            return LuaSingleton<LuaCommandManager>.Instance.Call_IsBattleRunning();
        }
    }
    #endregion
    int [] blueCamps ;
    int[] redCamps ;
    int[] showCapms;
    /// <summary>
    /// Entity id whose details are shown; it stays -1 until a character button is clicked.
    /// </summary>
    int showChar = -1;
    /// <summary>
    /// Width of each character button, recomputed by InitSize on every draw.
    /// </summary>
    int charBtnWidth = -1;
    int allBtnHeight = -1;
    /// <summary>
    /// True while the blue camp is shown; only the button tint depends on it.
    /// </summary>
    bool blueorRed = true;
    bool isInit = false;
    /// <summary>
    /// Number of entries in showCapms that are not -1.
    /// </summary>
    int nowChar = 0;

    public override void OnDraw(Rect rect)
    {
        // On the first draw only, InitDate fills the camp arrays, selects the blue camp and sizes
        // the buttons.
        if (!isInit)
            InitDate();
        UpData();

        Rect o_r = rect;
        o_r.height = Screen.height;
        o_r.width = Screen.width * 0.3f;
        GUI.Box(o_r, "");

        // The two camp buttons share a row, each 15% of the screen width, for 30% in total.
        o_r.height = allBtnHeight;
        o_r.width = Screen.width * 0.15f;

        GUI.color = Color.white;
        if (GUI.Button(o_r, "蓝方"))
        {
            ChangeBlue();
        }
        o_r.x += o_r.width;
        GUI.color = Color.red;
        if (GUI.Button(o_r, "红方"))
        {
            ChangeRed();
        }

        // Recomputed after the camp buttons because a click may have switched showCapms to an
        // array with a different number of entries.
        InitSize();

        o_r.x = rect.x;
        o_r.y += o_r.height;
        o_r.height = allBtnHeight;
        // The row's 30% of screen width is split across the entries that are not -1; for example,
        // 1920 * 0.3 / 4 = 144 pixels each.
        o_r.width = charBtnWidth;

        if (blueorRed)
            GUI.color = Color.white;
        else
            GUI.color = Color.red;
        // Slots 1 to 6 read showCapms[0] to showCapms[5], so the array is expected to hold at
        // least six entries. Skipped slots do not move x, so the drawn buttons stay packed
        // together.
        for (int i = 1; i < 7; i++ )
        {
            if (showCapms[i-1] == -1 || BattleAdapter.Instance.GetCharName(showCapms[i-1]) == "--无--")
                continue;
            if (GUI.Button(o_r, BattleAdapter.Instance.GetCharName(showCapms[i-1])))
            {
                // ShowInfoByID takes the 1-based slot and looks the entity id up again in
                // showCapms.
                ShowInfoByID(i);
            }
            o_r.x += o_r.width;
        }

        o_r.y += o_r.height;
        o_r.width = Screen.width * 0.2f;
        // With no selection, or a selected character without a name, only the camp and character
        // rows are drawn.
        if (showChar == -1)
            return;

        if (BattleAdapter.Instance.GetCharName(showChar) == "--无--")
            return;

        GUI.color = Color.green;
        o_r.x = rect.x;
        // Detail rows use a label column 20% of the screen wide, followed by a value column 10%
        // wide.
        GUI.Label(o_r, "now HP");
        o_r.x += o_r.width;
        o_r.width = Screen.width * 0.1f;
        GUI.Label(o_r, BattleAdapter.Instance.GetCharacterHP(showChar).ToString());

        o_r.x = rect.x;
        o_r.y += o_r.height;
        o_r.x = rect.x;
        GUI.Label(o_r, "now MP");
        o_r.x += o_r.width;
        o_r.width = Screen.width * 0.1f;
        GUI.Label(o_r, BattleAdapter.Instance.GetCharacterMP(showChar).ToString());

        o_r.x = rect.x;
        o_r.y += o_r.height;

        // One row per EAttributeType value, showing the enum name and the integer Lua returns for
        // that attribute id.
        foreach (Game.Common.EAttributeType value in Enum.GetValues(typeof(Game.Common.EAttributeType)))
        {

            o_r.x = rect.x;
            GUI.Label(o_r, value.ToString());
            o_r.x += o_r.width;
            o_r.width = Screen.width * 0.1f;
            int re = BattleAdapter.Instance.GetCharacterAttr(showChar, (int)value );
            GUI.Label(o_r, re.ToString());

            o_r.x = rect.x;
            o_r.y += o_r.height;
        }

    }

    /// <summary>
    /// The order matters: ChangeBlue needs the arrays from UpData, and InitSize counts entries in
    /// the showCapms that ChangeBlue sets.
    /// </summary>
    void InitDate()
    {
        UpData();
        ChangeBlue();
        InitSize();
        isInit = true;
    }

    void InitSize()
    {
        // Each row is 5% of the screen height, for example 54 pixels at 1080.
        allBtnHeight = (int)(Screen.height * 0.05f);
        UpNowChar();
        charBtnWidth = (int)(Screen.width*( 0.3/nowChar) );
    }

    void UpNowChar()
    {
        nowChar = 0;
        for (int i = 0; i < showCapms.Length;i++ )
        {
            if (showCapms[i] != -1)
                ++nowChar;
        }
    }

    void UpData()
    {
        blueCamps = BattleAdapter.Instance.GetBattleCharIDs(Game.Common.ECamps.eBlue);
        redCamps = BattleAdapter.Instance.GetBattleCharIDs(Game.Common.ECamps.eRed);
    }
    void ShowInfoByID(int id)
    {
        // Converts the 1-based slot used in OnDraw to an array index.
        showChar = showCapms[id - 1];
    }

    void ChangeBlue()
    {
        showCapms = blueCamps;
        blueorRed = true;
    }

    void ChangeRed()
    {
        showCapms = redCamps;
        blueorRed = false;
    }
}
