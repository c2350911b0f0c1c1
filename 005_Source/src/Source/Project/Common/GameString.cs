/*
 * Declares an empty GameString class with no members in Game.Common.
 */
namespace Game.Common
{
    public class GameString
    {
    }
}
