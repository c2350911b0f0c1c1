/*
 * Data bag describing one missile; it is the type that the SkillCallbacks.CastMissileHandle hook
 * receives.
 */
using Game.Common;

namespace Game.Skill
{
    public class MissileInfo
    {
        public bool m_FirstOneOnly;
        public int m_Index;
        public float m_Life;
        public int m_SkillID;
        public int m_CasterID;
        public int m_QTEPoint;
        public string m_Events;
        public FixedEffect m_HitEffect;
        public int[] m_TargetIDs;
    }
}
