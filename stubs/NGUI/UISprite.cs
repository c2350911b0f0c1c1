// Stand-in for NGUI's sprites and atlases (UIBasicSprite, UISprite, UISpriteData, UIAtlas, UISpriteAnimation; Tasharen's
// NGUI add-on, which cannot be had): an atlas is a list of named rectangles; sprites hold its name, fill and flip.
using System.Collections.Generic;
using UnityEngine;

public class UIBasicSprite : UIWidget
{
    public enum Type { Simple, Sliced, Tiled, Filled, Advanced }
    public enum Flip { Nothing, Horizontally, Vertically, Both }
    public static bool mUseBatchFill;

    public Type type;
    public Flip flip;
    [SerializeField] float mFillAmount = 1f;

    public float fillAmount
    {
        get { return mFillAmount; }
        set { value = Mathf.Clamp01(value); if (mFillAmount != value) { mFillAmount = value; mChanged = true; } }
    }
}

public class UISprite : UIBasicSprite
{
    public UIAtlas atlas;
    [SerializeField] string mSpriteName;

    public string spriteName
    {
        get { return mSpriteName; }
        set { if (mSpriteName != value) { mSpriteName = value; mChanged = true; } }
    }

    public UISpriteData GetAtlasSprite() { return atlas != null ? atlas.GetSprite(mSpriteName) : null; }

    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        // The size comes from the atlas rectangle alone, while NGUI's UISprite also adds the
        // sprite's padding and scales by the atlas pixel size.
        UISpriteData sd = GetAtlasSprite();
        if (sd != null && (type == Type.Simple || type == Type.Filled)) SetDimensions(sd.width, sd.height);
    }
}

[System.Serializable]
public class UISpriteData
{
    public string name;
    public int x, y, width, height;
}

public class UIAtlas : MonoBehaviour
{
    public string m_AtlasTexName;
    public List<UISpriteData> spriteList = new List<UISpriteData>();
    [System.NonSerialized] public Texture texture;

    public UISpriteData GetSprite(string name)
    {
        if (!string.IsNullOrEmpty(name))
            foreach (UISpriteData sd in spriteList) if (sd.name == name) return sd;
        return null;
    }
}

// Cycles the sprite through the atlas sprites whose names start with namePrefix.
public class UISpriteAnimation : MonoBehaviour
{
    [SerializeField] int mFPS = 30;
    [SerializeField] string mPrefix = "";
    [System.NonSerialized] UISprite mSprite;
    [System.NonSerialized] List<string> mNames = new List<string>();
    [System.NonSerialized] float mDelta;
    [System.NonSerialized] int mIndex;

    public int framesPerSecond { get { return mFPS; } set { mFPS = value; } }
    public string namePrefix { get { return mPrefix; } set { if (mPrefix != value) { mPrefix = value; RebuildSpriteList(); } } }

    void Start() { RebuildSpriteList(); }

    void RebuildSpriteList()
    {
        mSprite = GetComponent<UISprite>();
        mNames.Clear(); mIndex = 0;
        if (mSprite != null && mSprite.atlas != null)
            foreach (UISpriteData sd in mSprite.atlas.spriteList) if (sd.name.StartsWith(mPrefix)) mNames.Add(sd.name);
        mNames.Sort();
        if (mNames.Count > 0) mSprite.spriteName = mNames[0];
    }

    void Update()
    {
        if (mNames.Count < 2 || mFPS <= 0) return;
        mDelta += Time.deltaTime;
        float rate = 1f / mFPS;
        while (mDelta >= rate)
        {
            mDelta -= rate;
            // The animation always wraps to its first frame here, while NGUI's UISpriteAnimation
            // can stop on the last one when its loop flag is off.
            if (++mIndex >= mNames.Count) mIndex = 0;
            mSprite.spriteName = mNames[mIndex];
        }
    }
}
