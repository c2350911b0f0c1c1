/*
 * Four post-effect kinds; each PE_ name is an alias that shares an earlier member's value.
 */
namespace Engine.PostEffect
{
    public enum EPostEffectType
    {
        Glow,
        ColorCorrection,
        MotionBlur,
        ScreenBlend,
        PE_Glow = Glow,
        PE_ColorCorrection = ColorCorrection,
        PE_Gradual = ScreenBlend,
    }
}
