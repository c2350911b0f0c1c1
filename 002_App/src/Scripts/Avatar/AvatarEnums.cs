namespace Game.Common
{
    // layer priority: RendererInfo sorts by value and the highest layer wins its slot
    public enum EMaterialType
    {
        Invalid = -1,
        UniqueEveryOne,
        Attach,
        UniqueLast,
    }

    public enum EEquipModelPart
    {
        Body,
    }

    // row/column order of the transition table (Config/base_anim_controller.csv)
    public enum AnimStateIndex
    {
        Index_Idle1min, Index_Idle1, Index_Idle2, Index_Relax, Walk, Run, BattleIdle,
        SkillBeg, SkillCast1002, SkillEnd, SkillCast1004, SkillCast1005, SkillCasting, HurtBeg, HurtEnd, Death,
        SwimIdle, SwimMoveForward, SwimMoveBack, SwimMoveLeft, SwimMoveRight, SwimMoveForwardLeft, SwimMoveForwardRight,
        SwimMoveBackLeft, SwimMoveBackRight, SwimRun, SwimSlowRun, Fly,
    }
}

namespace GameCommon { }
