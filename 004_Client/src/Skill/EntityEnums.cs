namespace Game.Common
{
    // commands to Lua's CommandManager:ExcuteCommand; Lua answers a created monster with RecieveCommand(1, markId, entityId)
    // (ScenarioEntityAdapter.MessageListener)
    public enum ECmdType
    {
        eCreateMonsterByID = 1,
        eDestoryEntity,
        eCreateMonState,
        eScenario_CutSceneBegin,
        eScenario_Dialog,
        eScenario_SimpleDialog,
        eScenario_UiEffect,
        eScenario_PlaySound,
        eScenario_CameraFovEnter,
        eScenario_CameraFovLeave,
        eScenario_CameraLookState,
        eScenario_EntityVisible,
        eScenario_MoveImmediate,
        eScenario_MoveToLerp,
        eScenario_SetMat,
        eScenario_PlayAnimation,
        eScenario_PlayEff,
        eScenario_StopEff,
        eScenarioCmdPreload,
        eScenarioCmdPreloadResurce,
        PauseBattle,
        GM,
        FF_TimeOUT,
        CT_ShowOrHideEntity,
        CT_ShowOrHideMoneyLimit,
        AttachUI_Skill,
        DestoryUI_Skill,
        LuaEventBegin,
        LuaEventUpdate,
        LuaEventEnd,
    }

    // the value is the suffix of the battle root's `blue_{n}`/`red_{n}` joints
    public enum EBattlePosIndex
    {
        EBPI_NONE,
        BACK_1,
        BACK_2,
        BACK_3,
        FRONT_1,
        FRONT_2,
        FRONT_3,
        UNKNOW,
    }

    public enum EEntityEventType
    {
        EEET_ENTER_TRIGGER,
        EEET_LEAVE_TRIGGER,
        EEET_WINDBLADE,
        TRIGGER1 = EEET_ENTER_TRIGGER,
        TRIGGER2 = EEET_LEAVE_TRIGGER,
    }

    // entity tags (Entity.SetTag)
    public enum ETag
    {
        BattleRoot = 1,
        LOGIC,
    }

    public enum ENTITY_TAG
    {
        LOGIC = (int)ETag.LOGIC,
    }

    // the bits of HideEvent.MakeMask
    [System.Flags]
    public enum EHideRegion : uint
    {
        NO_HIDE = 0,
        OURSELF_MODEL = 0x1,
        STAGE = 0x2,
        OTHERALL_MODEL = 0x4,
        OTHERS_MODEL = 0x8,
        MYBATTLE_MODEL = 0x10,
        OTHERVICE_MODEL = 0x20,
        OTHERALL_REAL = 0x40,
        OTHERS_REAL = 0x80,
        OURSELF_REAL = 0x100,
        MONEY_BUF = 0x200,
    }

    // layers: UI and Entity as LuaInputManager names them; HIDE holds what stays bright over a dark scene
    public enum ELayer
    {
        UI = 5,
        SHOW = 10,
        HIDE = 11,
    }

    // the attribute indices Lua's GetEntityAttribute answers; no C# code names one
    public enum EAttributeType
    {
    }

    public enum MonsterCreateType
    {
        SCENARY_MONSTER,
    }
}

// namespaces RuntimeLogic.cs and LuaCommandManager.cs import; nothing they use lives in them
namespace AGE { }
namespace Interactive { }
namespace Engine.PostEffect.Test { }
namespace Engine.CameraCT { }
namespace Game.Logic { }
namespace Network.CommonType { }
