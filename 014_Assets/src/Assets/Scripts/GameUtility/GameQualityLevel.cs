/*
 * Ranks assets or features against one global quality level. A name prefix picks a level, and the
 * IsQualityEnough overloads pass when the current QualityLevel is at or above it, going by the
 * enum's numeric order.
 */
using UnityEngine;
using System;


public class GameQualitySetting
{
    public static QualityLevelType QualityLevel { get; set; }

    public static bool IsQualityEnough(QualityLevelType q)
    {

        return QualityLevel >= q;
    }
    public static bool IsQualityEnough(int v)
    {
        return QualityLevel >= (QualityLevelType)v;
    }

    public static bool IsQualityEnough(string name)
    {
        return QualityLevel >= GetQualityByName(name);
    }

    /// <summary>
    /// 通过查询名称获取质量类型
    /// 模型与贴图都使用此接口
    /// </summary>
    /// <returns>The quality by name.</returns>
    /// <param name="name">Name.</param>
    public static QualityLevelType GetQualityByName(string name)
    {
        // Prefixes are case-sensitive: "ex=rock" gives Extreme, while "rock" or "H=rock" gives
        // Low.
        if (name.StartsWith("h="))
        {
            return QualityLevelType.High;
        }

        else if (name.StartsWith("m="))
        {
            return QualityLevelType.Medium;
        }
        else if (name.StartsWith("ex="))
        {
            return QualityLevelType.Extreme;
        }
        return QualityLevelType.Low;
    }
}
