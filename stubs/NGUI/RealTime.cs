// Stand-in for NGUI's RealTime (Tasharen's NGUI add-on, which cannot be had): time that ignores Time.timeScale.
using UnityEngine;

public static class RealTime
{
    public static float time { get { return Time.unscaledTime; } }
    public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}
