/*
 * Holds the static hook table through which the skill system reaches the host: event-list
 * progress, character movement and animation, audio, effects, camera, missiles, visibility, UI,
 * Lua and preloading. Every field is a static delegate that stays null until assigned, and
 * GameSkill checks the three list hooks for null before each call, so an unassigned hook is
 * skipped there. The table is shared by all skills, so assigning a hook replaces it for every
 * skill at once.
 */
using Game.Common;
using UnityEngine;

namespace Game.Skill
{
    public class SkillCallbacks
    {
        /// <summary>
        /// index is the event list index: 0 for the first list, and for the last list plus one when
        /// GameSkill steps past the end.
        /// </summary>
        public delegate void OnEventsBegin(int caster, int skillID, int index);

        public delegate void OnEventsEnd(int caster, int skillID, int index);

        /// <summary>
        /// Receives the caster and GameSkill.LogicID, not the skill ID.
        /// </summary>
        public delegate void OnFastForwardTimeOut(int casterID, int logicID);

        // 角色移动相关，如果没有，则由Hit后反向位移
        public delegate void CharacterMove(int caster, SkillMoveData moveData, bool resetSpawnPos);

        // 设置动画状态
        public delegate void SetAnimState(int caster, int subState, float speed, float normalizeTime = 0f);

        //播放音效， 该接口已经做了数据合并
        public delegate void PlayAudio(int casterID, string name, bool loop, float duration);

        //终止音效
        public delegate void StopAudio(int casterID, string name);

        //播放镜头震动
        public delegate void PlayCamShake(ECameraShakeType shakeType);

        //设置慢放
        public delegate float TimeScale(float scale);

        //播放特效（绑定在身上）
        public delegate PList<int> PlayEffect(int characterID, string name, string from, string to, float life);

        // 播放特效
        public delegate PList<int> PlayFixedEffect(int characterID, string name, string from, string to, float life, bool oneOnly, int[] targetIDs);

        // 播放带移动的特效
        public delegate PList<int> PlayMoveEffect(int characterID, string name, string from, string to, float life, int[] target, float moveTime);

        // 停止角色身上的特效
        public delegate void DestorEntityEffect(int characterID, string name);

        // 停止特效
        public delegate void DestorEffect(int effectID);

        // 发射导弹
        public delegate void CastMissileHandle(MissileInfo info);

        // 隐藏角色
        public delegate void HideCallback(int caster, uint mask, bool hide, int[] targetIDs);

        public delegate void DarkSceneCallBack(int caster, int[] targetIDs, bool dark);

        // UI
        public delegate void UIEventCallback(int caster, int logicID, string res, bool follow, Vector3 offset);

        // 镜头
        public delegate void CameraEventCallback(int caster, string res, string resEx, string bing, string bindEx, float life,
                                                 float normalizeTime, bool changeAxis);

        // lua
        public delegate void LuaEventCallback(int caster, int logicID, string param);

        /// <summary>
        /// Called by GameSkill.StartNextEvents after the index has been raised, so the first call
        /// reports 0.
        /// </summary>
        public static OnEventsBegin ms_OnEventsBegin;

        /// <summary>
        /// Called by GameSkill.Update when the event clock reaches the list length, after leftover
        /// Doing events are stopped and before the next list starts or the end callback runs.
        /// </summary>
        public static OnEventsEnd ms_OnEventsEnd;

        /// <summary>
        /// Called by GameSkill.Update only in the frame whose time step crosses the fast-forward
        /// time.
        /// </summary>
        public static OnFastForwardTimeOut ms_OnFFTimeOut;

        public static CharacterMove ms_CharacterMove;

        public static SetAnimState ms_SetAnimState;

        public static PlayAudio ms_PlayAudio;

        public static StopAudio ms_StopAudio;

        public static PlayCamShake ms_PlayCamShake;

        public static TimeScale ms_TimeScale;

        public static PlayEffect ms_PlayAttachedEffect;

        public static PlayFixedEffect ms_PlayFixedEffect;

        public static PlayMoveEffect ms_PlayMoveEffect;

        public static DestorEntityEffect ms_DestoryEntityEffect;

        public static DestorEffect ms_DestoryEffect;

        public static CastMissileHandle ms_CastMissileCallback;

        public static HideCallback ms_HideOrShowCallback;

        public static DarkSceneCallBack ms_DarkSceneCallBack;

        public static UIEventCallback ms_UIEventBeginCallback;

        public static UIEventCallback ms_UIEventEndCallback;

        public static CameraEventCallback ms_CameraEventBeginCallback;

        public static CameraEventCallback ms_CameraEventEndCallback;

        public static LuaEventCallback ms_LuaEventBeginCallback;

        public static LuaEventCallback ms_LuaEventUpdateCallback;

        public static LuaEventCallback ms_LuaEventEndCallback;

        public static System.Action<string> ms_PreloadEffectCallback; // 特效预加载接口
        public static System.Action<string> ms_PreloadAudioCallback; // 音效预加载接口
        public static System.Action<string> ms_PreloadCamClip; // Clip预加载接口
        public static System.Action<string[], System.Action> ms_PreloadAllEffectCallback; // 播放特效前，预加载所有特效
        public static System.Action<string[], System.Action> ms_PreloadAllCamClip; // 播放前，预加载所有Clip
    }
}
