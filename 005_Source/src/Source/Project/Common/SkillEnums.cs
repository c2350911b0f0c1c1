/*
 * Enums and structs for skill movement, fixed effects and animation sub-states; SkillMoveData
 * pairs how to move with where to move, plus offset, time and facing.
 */
using UnityEngine;

namespace Game.Common
{
    public enum ECameraShakeType
    {
        ECameraShake_VertNormal,
    }

    public enum EMoveType
    {
        MoveInTime,
        FORWARD,
        TRANSPORT,
        /// <summary>
        /// Alias sharing MoveInTime's value 0, so converting 0 back to a name may give either.
        /// </summary>
        INTERPOLATION = MoveInTime,
    }

    public enum EMoveTarget
    {
        MT_Target,
        BATTLE_SIDE_CENTER,
        MY_BATTLE_SIDE_CENTER,
        THEIR_BATTLE_SIDE_CENTER,
        TO_SPAWN_POS,
        TAG_TARGET,
        /// <summary>
        /// Alias of MT_Target (0), the value a default SkillMoveData holds.
        /// </summary>
        DEF_TARGET = MT_Target,
    }

    public struct SkillMoveData
    {
        public bool lookAtTarget;
        public EMoveType moveType;
        public EMoveTarget moveTarget;
        /// <summary>
        /// A reference array, so copying the struct shares it; a default instance holds null.
        /// </summary>
        public int[] targetIDs;
        public Vector3 offset;
        public float moveTime;
    }

    public struct FixedEffect
    {
        public string name;
        public string attach;
        public float life;
    }

    public enum EEntityType
    {
    }

    public enum EAnimationState
    {
        Invalid = -1,
    }

    // a sub-state's value is its state * 1000 + n (EquipAnimation.GetSubStates)
    public enum EAnimationSubState
    {
        /// <summary>
        /// Values under 1000 fall in state 0: Idle1 through AnimFlyIdle1 are n = 1 to 8.
        /// </summary>
        Idle1 = 1,
        Idle2 = 2,
        Idle1min = 3,
        Relax = 4,
        Walk = 5,
        Run = 6,
        BattleIdle = 7,
        AnimFlyIdle1 = 8,
        AnimSkillBeg1001 = 1001,
        AnimSkillCast1002 = 1002,
        AnimSkillEnd1003 = 1003,
        AnimSkillCast1004 = 1004,
        AnimSkillCast1005 = 1005,
        AnimSkillCasting2001 = 2001,
        AnimHurtBeg3001 = 3001,
        AnimHurtEnd3002 = 3002,
        AnimDeath5001 = 5001,
        AnimSwimIdle6001 = 6001,
        AnimSwimForward7001 = 7001,
        AnimSwimBack7002 = 7002,
        AnimSwimLeft7003 = 7003,
        /// <summary>
        /// 7004 splits into state 7 and n 4, as 7004 / 1000 and 7004 % 1000.
        /// </summary>
        AnimSwimRight7004 = 7004,
        AnimSwimForwardLeft7005 = 7005,
        AnimSwimForwardRight7006 = 7006,
        AnimSwimBackLeft7007 = 7007,
        AnimSwimBackRight7008 = 7008,
        AnimSwimRun7009 = 7009,
        AnimSwimRun7010 = 7010,
        eAnimState_Idle = Idle1,
    }
}
