/*
 * Camps and log levels; the aliases share values, so BLUE, Blue and eBlue are equal.
 */
namespace Game.Common
{
    public enum ECamps
    {
        ECT_NONE = 0,
        BLUE = 1,
        RED = 2,
        MAX = 3,
        Blue = BLUE, CAMP_BLUE_SIDE = BLUE, eBlue = BLUE,
        Red = RED, CAMP_RED_SIDE = RED, eRed = RED,
    }

    public enum ELogLevel
    {
        Low = 0,
        Medium = 1,
        High = 2,
    }
}
