/*
 * Orders skill events by ascending Delay; SkillInfoManager sorts each event list with it.
 */
namespace Game.Skill
{
    public class SkillCommon
    {
        public static int Sort(SkillEventBase one, SkillEventBase other)
        {
            return one.Delay.CompareTo(other.Delay);
        }
    }
}
