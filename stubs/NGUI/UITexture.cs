// Stand-in for NGUI's UITexture (Tasharen's NGUI add-on, which cannot be had): a widget showing a texture with a
// material or shader, as state.
using UnityEngine;

public class UITexture : UIWidget
{
    [SerializeField] Texture mTexture;
    [SerializeField] Material mMat;
    [SerializeField] Shader mShader;

    public Texture mainTexture { get { return mTexture; } set { if (mTexture != value) { mTexture = value; mChanged = true; } } }
    public Material material { get { return mMat; } set { if (mMat != value) { mMat = value; mChanged = true; } } }
    public Shader shader { get { return mShader; } set { if (mShader != value) { mShader = value; mChanged = true; } } }

    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        if (mTexture != null) SetDimensions(mTexture.width, mTexture.height);
    }
}
