/*
 * Declares the enums shared by the skill system: which character an action applies to, event list
 * kinds and indices, and an event's run state.
 */
using Common;
using UnityEngine;

namespace Game.Skill
{
    #region 技能交互对象

    public enum ESkillCharacterType
    {
        Caster,

        FirstTarget,
        EachTarget,
    }

    #endregion

    public enum EEventListType
    { 
        Process,
        TimeLife,
    }

    public enum EEventListIndex
    {
        BeforeList, 
        Count
    }

    #region SkillEvent States

    public enum EventState{

        Waiting,
        Doing,
        Stop,

    }

    #endregion
}
