namespace Game.Common
{
    // a Unity layer number (0-31): UIMaskManager puts a mask on it (CameraManager gives the mask camera's layer)
    public enum EGameLayer
    {
    }
}
