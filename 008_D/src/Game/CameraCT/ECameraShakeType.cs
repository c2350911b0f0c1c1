namespace Game.Common
{
    // the list index of the shake data Lua gives (SetCameraShakeData)
    public enum ECameraShakeType
    {
        ECameraShake_VertNormal,
    }
}
