/// <summary>
/// 游戏的状态
/// </summary>
public enum EGameState
{
    /// <summary>
    /// 未知状态
    /// </summary>
    None = 0,
    /// <summary>
    /// 启动中
    /// </summary>
    Start,
    /// <summary>
    /// Implicitly 2 after Start; inserting earlier members renumbers it.
    /// </summary>
    Main,
}
