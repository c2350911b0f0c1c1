/*
 * Drives a Unity legacy Animation component from a table of animation states, loading each state's
 * clip on demand through AssetSpawnManager. FillAnimClipInfo builds one pooled AnimClipInfo per
 * state id. SetAnimationState records the requested animation in m_LogicAnim and plays it at once
 * if its clip is loaded; otherwise it starts an asynchronous load, and LoadAnimClipCallback plays
 * the clip on arrival if it is still the requested one. ApplyAnimatorParam turns the request into
 * m_RunningAnim, adds the clip, and plays it or cross-fades to it. UpdateAnim moves non-looping
 * clips on to the state given by AnimationControl.GetNextState. The constructor sets things up,
 * Reset swaps the clip table, and FinalAnim releases every clip.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Game.Common;
using Engine.Resource;

namespace Game.Avatar
{
    /////装备动画组件
    [Serializable]
    public class EquipAnimation
    {
        //装备的动画状态 Idle,Move等
        public class AnimClipInfo
        {
            /// <summary>
            /// The state id; it equals this object's key in m_AnimClips and the value kept in
            /// m_LoadingAnims while loading.
            /// </summary>
            public int m_State;

            /// <summary>
            /// Besides identifying the resource, its Name is the state name under which the clip is
            /// added to the Animation component.
            /// </summary>
            public ResHandle m_ClipHandle = ResHandle.Empty;

            public AnimationClip m_Clip;

            /// <summary>
            /// True from LoadAnimClip until the load callback or a cancel, so a second load request
            /// for the same state is skipped.
            /// </summary>
            public bool m_Loading;

            static public int MaxUnused
            {
                get
                {
                    return ms_MaxUnused;
                }
                set
                {
                    ms_MaxUnused = value;
                }
            }


            /// <summary>
            /// Private so that instances only come from Create, which draws on the shared pool
            /// first.
            /// </summary>
            private AnimClipInfo()
            {
            }

            public void Reset(int state, ResHandle handle)
            {
                m_State = state;
                m_ClipHandle = handle;
                m_Loading = false;
                m_Clip = null;
            }

            /// <summary>
            /// Keeps the existing handle when the name is unchanged, so no new handle is created.
            /// It always drops the clip reference and the loading flag, so any earlier clip must
            /// already have been released.
            /// </summary>
            public void Reset(int state, string animName)
            {
                m_State = state;
                if (m_ClipHandle.Name != animName)
                    m_ClipHandle = ResHandle.CreateResHandle(animName, EResType.Ani);
                m_Loading = false;
                m_Clip = null;
            }

            static int ms_MaxUnused = 100;
            /// <summary>
            /// Pool shared by all EquipAnimation instances; it holds at most MaxUnused objects, 100
            /// unless changed.
            /// </summary>
            static List<AnimClipInfo> ms_Unused = new List<AnimClipInfo>();
            /// <summary>
            /// The object is reset to an empty handle before pooling so that it holds no clip or
            /// name. Once the pool is full, extra objects are simply not kept.
            /// </summary>
            static public void AddUnused(AnimClipInfo clipInfo)
            {
                if (clipInfo != null && ms_Unused != null && ms_Unused.Count < MaxUnused)
                {
                    clipInfo.Reset(0, ResHandle.Empty);
                    ms_Unused.Add(clipInfo);
                }
            }

            /// <summary>
            /// Reuses the oldest pooled object at index 0 if any, otherwise allocates a new one,
            /// then sets its state and clip name.
            /// </summary>
            static public AnimClipInfo Create(int state, string animName)
            {
                AnimClipInfo animClipInfo = null;
                if (ms_Unused != null && ms_Unused.Count > 0)
                {
                    animClipInfo = ms_Unused[0];
                    ms_Unused.RemoveAt(0);
                }
                if (animClipInfo == null)
                {
                    animClipInfo = new AnimClipInfo();
                }
                animClipInfo.Reset(state, animName);
                return animClipInfo;
            }
        }

        //动画资源handle
        [Serializable]
        public struct AnimHandle
        {
            public string m_Name;

            public int m_AnimID;

            public bool m_FadeIn;

            public bool m_AutoNext;

            //跳转到指定normalize时间
            public float m_NormalizeTime;

            /// <summary>
            /// Marks "nothing requested or playing", with fade-in and auto-next left at their
            /// defaults of true.
            /// </summary>
            public static AnimHandle NoneAnim = new AnimHandle(ResHandle.Empty, AnimIDNone);

            public AnimHandle(ResHandle handle, int id)
            {
                m_Name = handle.Name;
                m_AnimID = id;
                m_FadeIn = true;
                m_AutoNext = true;
                m_NormalizeTime = 0;
            }
            public void SetData(string name, int animID, bool fadeIn, bool autoNext, float normalizeTime)
            {
                m_Name = name;
                m_AnimID = animID;
                m_FadeIn = fadeIn;
                m_AutoNext = autoNext;
                m_NormalizeTime = normalizeTime;
            }
            /// <summary>
            /// Copies all five fields from the referenced handle; this is how a request becomes the
            /// running animation.
            /// </summary>
            public void CopyData(ref AnimHandle animHandle)
            {
                m_Name = animHandle.m_Name;
                m_AnimID = animHandle.m_AnimID;
                m_FadeIn = animHandle.m_FadeIn;
                m_AutoNext = animHandle.m_AutoNext;
                m_NormalizeTime = animHandle.m_NormalizeTime;
            }
        }

        static int ms_AnimIDNone;
        /// <summary>
        /// The id meaning "no animation". SetAnimationState ignores requests for it, and a first
        /// request that finds m_LogicAnim at this id starts without a fade.
        /// </summary>
        public static int AnimIDNone
        {
            get { return ms_AnimIDNone; }
            set { ms_AnimIDNone = value; }
        }

        static bool ms_ForcePreload;
        /// <summary>
        /// When true, each clip load also calls ResourceManager.PreloadRes on the handle before
        /// spawning it.
        /// </summary>
        public static bool ForcePreload
        {
            get { return ms_ForcePreload; }
            set { ms_ForcePreload = value; }
        }

        /// <summary>
        /// Null before a successful InitAnim and after FinalAnim; SetAnimationState and
        /// ApplyAnimatorParam do nothing while it is null.
        /// </summary>
        public Animation m_Animation;

        //待播放的动画
        AnimHandle m_LogicAnim;

        //正在播放的动画
        AnimHandle m_RunningAnim;

        //当前动画状态切换时的混合时间
        float m_CrossFadeTime;

        //当前动画播放了多长时间
        float m_AnimTime;

        /// <summary>
        /// While set, UpdateAnim stops counting time and SetAnimationState throws requests away
        /// rather than queueing them.
        /// </summary>
        bool m_IsPause;

        //动画clip全部加载完成的回调
        Action m_OnClipLoaded;
        /// <summary>
        /// Replaces the pending one-shot callback; it runs the next time Ready becomes true.
        /// </summary>
        public Action OnClipLoaded
        {
            set { m_OnClipLoaded = value; }
        }


        //动画设置侦听
        public Func<int, int> m_SetAnimListener;

        //英雄所有动画已经全部加载完毕
        bool m_Ready;

        public bool HasAnimLoaded()
        {
            return Ready;
        }

        bool Ready
        {
            get { return m_Ready; }

            // Becoming true runs the callback once and then clears it; becoming false does not
            // re-arm it. ApplyAnimatorParam is what sets it to true, just before a clip starts.
            set
            {
                m_Ready = value;
                if (m_Ready && m_OnClipLoaded != null)
                {
                    m_OnClipLoaded();
                    m_OnClipLoaded = null;
                }
            }
        }

        /// <summary>
        /// Length of the running clip if it does not loop, or -1 for a looping clip or before
        /// anything has played; UpdateAnim only counts time while it is 0 or more.
        /// </summary>
        float m_CurrentStateClipTime = -1;
        float m_Speed = 1;

        public float m_DefaultCrossTime = 0.15f; //播放动画默认的渐变时间 idle->run

        //state, clip名(like "1_100_1")
        Dictionary<int, AnimClipInfo> m_AnimClips = new Dictionary<int, AnimClipInfo>(5);

        /// <summary>
        /// Selects EAnimationSubState values v with state*1000 &lt; v &lt; state*1000+999. For
        /// example, state 2 yields the defined values from 2001 to 2998, and 2000 itself is
        /// excluded.
        /// </summary>
        static public List<EAnimationSubState> GetSubStates(EAnimationState state)
        {
            List<EAnimationSubState> subStates = new List<EAnimationSubState>();
            Array enums = Enum.GetValues(typeof(EAnimationSubState));
            int index = 0;
            for (int i = 0; i < enums.Length; ++i)
            {
                index = (int)enums.GetValue(i);
                if (index > (int)state * 1000 && index < (int)state * 1000 + 999)
                    subStates.Add((EAnimationSubState)enums.GetValue(i));
            }
            return subStates;
        }

        //正在加载clip的state值
        List<int> m_LoadingAnims = new List<int>();

        public EquipAnimation(Animation animation,
                             AnimState[] clips,
                             Action onClipLoaded)
        {
            m_OnClipLoaded = onClipLoaded;

            // The callback is stored first, and InitAnim's Ready = false does not fire it, so it
            // waits for the first clip to play.
            InitAnim(animation, clips);
        }

        void InitAnim(Animation animation,
                       AnimState[] clips)
        {
            try
            {
                m_SetAnimListener = null;
                Ready = false;

                // With no component, the method logs an error and stops before building any clip
                // table, so later play requests return early.
                if (animation == null)
                {
                    Debug.LogError("EquipAnimation::InitAnim animator is null");
                    return;
                }

                m_Animation = animation;

                FillAnimClipInfo(clips);

                m_LogicAnim = AnimHandle.NoneAnim;
                m_RunningAnim = AnimHandle.NoneAnim;
                m_AnimTime = 0.0f;
                m_Speed = 1.0f;
            }
            catch (Exception e)
            {
                GameLog.LogError(string.Format("EquipAnimation:InitAnim hit Exception {0}", e.ToString()));
            }
        }

        public void FinalAnim()
        {
            try
            {
                m_SetAnimListener = null;
                Ready = false;
                m_Animation.Stop();
                UnloadAllAnimClip();
                m_Animation.clip = null;
                m_Animation = null;
                m_LogicAnim = AnimHandle.NoneAnim;
                m_RunningAnim = AnimHandle.NoneAnim;
                m_AnimTime = 0.0f;
                m_Speed = 1.0f;
            }
            catch (Exception e)
            {
                GameLog.LogError("EquipAnimation:FianlAnim hit Exception " + e.ToString());
            }
        }

        /// <summary>
        /// Builds one AnimClipInfo per distinct state id. If an id repeats in clips, the same
        /// object is reset and the last name wins. Only clips that ResourceManager already reports
        /// as containing are loaded here; the rest load on their first request or preload.
        /// </summary>
        void FillAnimClipInfo(AnimState[] clips)
        {
            if (clips != null)
            {
                AnimClipInfo animClipInfo = null;
                int state = -1;
                
                for (int i = 0; i < clips.Length; i++)
                {
                    state = clips[i].m_AnimID;

                    animClipInfo = null;
                    if (m_AnimClips.TryGetValue(state, out animClipInfo))
                        animClipInfo.Reset(state, clips[i].m_ClipName);
                    else
                    {
                        animClipInfo = AnimClipInfo.Create(state, clips[i].m_ClipName);
                        m_AnimClips.Add(state, animClipInfo);
                    }

                    //预加载该状态时预先加载的动画
                    if (ResourceManager.Instance.ContainRes(animClipInfo.m_ClipHandle))
                    {
                        LoadAnimClip(animClipInfo);
                    }
                }
            }
        }

        //怪物由回收池复用时被调用
        public void OnRecover()
        {
            Ready = false;
        }

        //换皮时调用
        public void Reset(AnimState[] clips)
        {
            Ready = false;
            m_Animation.Stop();
            m_LogicAnim = AnimHandle.NoneAnim;
            m_RunningAnim = AnimHandle.NoneAnim;
            m_AnimTime = 0.0f;
            m_Speed = 1.0f;
            UnloadAllAnimClip();
            FillAnimClipInfo(clips);
        }

        //只预先加载, 不播放
        public void PreloadAnimClip(int subState)
        {
            if (m_AnimClips == null)
                return;

            AnimClipInfo animClipInfo = null;
            if (!m_AnimClips.TryGetValue(subState, out animClipInfo))
                return;

            if (animClipInfo == null || animClipInfo.m_Loading || animClipInfo.m_Clip != null)
                return;

            if (ForcePreload)
                ResourceManager.Instance.PreloadRes(animClipInfo.m_ClipHandle);
            LoadAnimClip(animClipInfo);
        }

        public void UpdateAnim(float dTime)
        {
            try
            {
                if (m_CurrentStateClipTime < 0 || m_IsPause)
                    return;

                // Example: for a non-looping 1.0 s clip, once frames add up to 0.96 s, 1.0 - 0.96
                // = 0.04 is below 0.05, so the next state is requested slightly before the clip
                // ends.
                m_AnimTime += dTime;

                //播放完以后自动转换成待机状态, 预留0.05秒
                if (m_CurrentStateClipTime - m_AnimTime < 0.05f && m_RunningAnim.m_AutoNext)
                {
                    int state = AnimationControl.GetNextState(m_RunningAnim.m_AnimID);
                    // If the next clip is not loaded yet, this call repeats every frame until it
                    // plays, but LoadAnimClipEx skips states that are already loading.
                    SetAnimationState(state, true, true);
                }
            }
            catch (Exception e)
            {
                GameLog.LogError(string.Format("EquipAnimation:UpdateAnim hit Exception {0}", e.ToString()));
            }
        }

        /// <summary>
        /// Only stores the value; it reaches the AnimationState on the next ApplyAnimatorParam or
        /// Resume.
        /// </summary>
        public void SetSpeed(float speed)
        {
            m_Speed = speed;
        }

        public float GetSpeed()
        {
            return m_Speed;
        }

        public void Pause()
        {
            // Sets the speed to zero on every state in the component, not only the running one.
            foreach (AnimationState animState in m_Animation)
                animState.speed = 0f;

            m_IsPause = true;
        }

        public void Resume()
        {
            // Sets every state back to m_Speed, and only when paused, so Resume without a Pause
            // leaves the speeds alone.
            if (m_IsPause)
            {
                foreach (AnimationState animState in m_Animation)
                    animState.speed = m_Speed;
                m_IsPause = false;
            }
        }

        /// <summary>
        /// Retries the requested animation. Unknown ids do nothing, and ApplyAnimatorParam refuses
        /// while the clip is still unloaded.
        /// </summary>
        public void AsyncPlayAnimation()
        {
            if (m_AnimClips == null)
                return;

            AnimClipInfo animClipInfo = null;
            if (m_AnimClips.TryGetValue(m_LogicAnim.m_AnimID, out animClipInfo))
                ApplyAnimatorParam(animClipInfo);
        }

        //setAnimationState
        //subState : Game.Common.EAnimationSubState
        //fadeIn : 从前一个动画过渡到目标动画需要过渡的时间
        public void SetAnimationState(int subState, bool fadeIn, bool autoNext, float normalizeTime = 0f)
        {
            try
            {
                if (subState == AnimIDNone)
                    return;

                if (m_Animation == null)
                    return;

                if (m_AnimClips == null)
                    return;

                if (m_SetAnimListener != null)
                    subState = m_SetAnimListener(subState);

                if (!m_IsPause)
                {
                    AnimClipInfo animClipInfo = null;
                    if (m_AnimClips.TryGetValue(subState, out animClipInfo) && animClipInfo != null)
                    {
                        //第一次fadeIn必须是false
                        if (m_LogicAnim.m_AnimID == AnimIDNone)
                            fadeIn = false;

                        //记录动画参数
                        m_LogicAnim.SetData(animClipInfo.m_ClipHandle.Name, animClipInfo.m_State, fadeIn, autoNext, normalizeTime);

                        if (animClipInfo != null)
                        {
                            //当前动画已经加载了
                            if (animClipInfo.m_Clip != null)
                            {
                                ApplyAnimatorParam(animClipInfo);
                            }
                            else
                            {
                                //如果当前动画没有加载，则异步加载
                                LoadAnimClipEx(m_LogicAnim.m_AnimID);
                            }
                        }
                        else
                            if (Debug.isDebugBuild)
                                Debug.LogWarning("EquipAnimation::SetAnimationState animClipInfo is null");
                    }
                    else
                        if (Debug.isDebugBuild)
                            Debug.LogWarning(string.Format("EquipAnimation::SetAnimationState not find state {0}({1}), {2}",
                                                              subState,
                                                              (EAnimationSubState)subState, 
                                                              m_Animation.name), 
                                             m_Animation);
                }
            }
            catch (Exception e)
            {
                GameLog.LogError(string.Format("EquipAnimation:SetAnimationState hit Exception {0} {1}", e.ToString(), subState.ToString()));
            }
        }

        /// <summary>
        /// 根据动画状态播放动画
        /// </summary>
        bool ApplyAnimatorParam(AnimClipInfo animClipInfo)
        {
            if (m_Animation == null)
            {
                if (Debug.isDebugBuild)
                    Debug.LogWarning("EquipAnimation::ApplyAnimatorParam faild m_Animation == null");
                return false;
            }

            if (animClipInfo == null)
            {
                if (Debug.isDebugBuild)
                    Debug.LogWarning("EquipAnimation::ApplyAnimatorParam faild animClipInfo == null");
                return false;
            }

            if (animClipInfo.m_Clip == null)
            {
                if (Debug.isDebugBuild)
                    Debug.LogWarning("EquipAnimation::ApplyAnimatorParam faild animClipInfo.m_Clip == null");
                return false;
            }

            //动画ID在切换，从动画跳到待机动画时，需要判断切换动画是否生效了

            //重置动画时间
            m_AnimTime = 0;

            //动画之间渐变
            AnimStateTrans animStateTrans = AnimationControl.GetCrossFadeTime(m_RunningAnim.m_AnimID, m_LogicAnim.m_AnimID);
            if (animStateTrans != null)
                m_CrossFadeTime = animStateTrans.crossFadeTime;
            else
                m_CrossFadeTime = 0f;
            // A transition that forbids switching leaves the current animation running while the
            // component is playing; m_LogicAnim keeps the request, and false is returned.
            if (animStateTrans != null && !animStateTrans.trans)
            {
                if (m_Animation.isPlaying)
                    return false;
            }

            //正在Play的动画，换成了跑出的动画，当前正在播放的动画才算播放了
            m_RunningAnim.CopyData(ref m_LogicAnim);

            //如果这个动画不过度渐变进入, 那么置为0
            if (!m_RunningAnim.m_FadeIn)
                m_CrossFadeTime = 0;

            Ready = true;

            //Play动画
            string stateName = m_RunningAnim.m_Name;
            AnimationClip clip = animClipInfo.m_Clip;
            // Unity objects convert to bool as "not null", and clip is non-null here, so the clip
            // is added under its resource name only when the component has no state with that
            // name.
            if (m_Animation != null && (bool)m_Animation[stateName] != (bool)clip)
                m_Animation.AddClip(clip, stateName);

            AnimationState state = m_Animation[stateName];
            if (state != null)
            {
                if (state.speed != m_Speed)
                    state.speed = m_Speed;
                // A normalize time of 0 leaves the state's current time as it is; only a non-zero
                // value jumps to that fraction of the clip.
                if (m_RunningAnim.m_NormalizeTime != 0f && state.normalizedTime != m_RunningAnim.m_NormalizeTime)
                    state.normalizedTime = m_RunningAnim.m_NormalizeTime;
            }

            // Looping clips get -1, so UpdateAnim never moves them on automatically.
            m_CurrentStateClipTime = clip.wrapMode == WrapMode.Loop ? -1 : clip.length;

            if (m_Animation.isPlaying)
            {
                // A fade shorter than 0.01 s is done as Stop then Play, a hard cut; longer fades
                // cross-fade from whatever is playing. An idle component just plays.
                if (m_CrossFadeTime < 0.01f)
                {
                    m_Animation.Stop();
                    m_Animation.Play(stateName);
                }
                else
                    m_Animation.CrossFade(stateName, m_CrossFadeTime);
            }
            else
                m_Animation.Play(stateName);

            return true;
        }

        /// <summary>
        /// Returns true only when the clip for the handle's id is loaded. Unknown ids return false;
        /// otherwise the method may start the load and still returns false.
        /// </summary>
        bool CheckAnimClip(AnimHandle animHandle, bool loadClip)
        {
            if (m_AnimClips == null)
            {
                GameLog.LogError("EquipAnimation::CheckAnimClip m_AnimClips is null");
                return false;
            }

            AnimClipInfo animClipInfo = null;
            if (!m_AnimClips.TryGetValue(animHandle.m_AnimID, out animClipInfo))
                return false;

            if (animClipInfo != null && animClipInfo.m_Clip != null)
                return true;

            //如果当前动画没有加载，则异步加载
            if (loadClip)
                LoadAnimClipEx(animHandle.m_AnimID);

            return false;
        }

        void LoadAnimClip(AnimClipInfo animClipInfo)
        {
            // An empty handle, as held by pooled objects, has nothing to load.
            if (animClipInfo == null || animClipInfo.m_ClipHandle.IsEmpty)
                return;

            animClipInfo.m_Loading = true;
            // The state is recorded so that LoadAnimClipCallback, which only receives the handle,
            // can find the state it belongs to.
            m_LoadingAnims.Add(animClipInfo.m_State);

            if (ForcePreload)
                ResourceManager.Instance.PreloadRes(animClipInfo.m_ClipHandle);
            AssetSpawnManager.Instance.SpawnAsset(animClipInfo.m_ClipHandle, LoadAnimClipCallback);
        }

        void LoadAnimClipEx(int subState)
        {
            if (m_AnimClips != null)
            {
                AnimClipInfo animClipInfo = null;
                // Unknown ids and states whose clip is already loaded are ignored.
                if (m_AnimClips.TryGetValue(subState, out animClipInfo) && animClipInfo.m_Clip == null)
                {
                    //如果这个动画是异步加载的，已经加载了，则不再加载
                    if (animClipInfo.m_Loading)
                        return;

                    LoadAnimClip(animClipInfo);
                }
            }
        }

        void LoadAnimClipCallback(ResHandle handle, UnityEngine.Object obj)
        {
            AnimationClip clip = obj as AnimationClip;
            if (clip == null)
            {
                GameLog.LogError("EquipAnimation::LoadAnimClipCallback obj is not AnimationClip " + handle.Name);
                // An object that is not an AnimationClip is logged and handed back to
                // AssetSpawnManager.
                AssetSpawnManager.Instance.UnspawnAsset(obj);
                return;
            }

            bool check = false;
            if (m_LoadingAnims != null && m_AnimClips != null)
            {
                //寻找到这个动画资源属于哪个状态
                AnimClipInfo animClipInfo = null;
                // Only the first pending state with an equal handle is resolved, after which the
                // loop stops. Each LoadAnimClip call adds one entry and makes one spawn request,
                // so there is one callback per entry.
                for (int i = 0; i < m_LoadingAnims.Count; i++)
                {
                    animClipInfo = null;
                    if (m_AnimClips.TryGetValue(m_LoadingAnims[i], out animClipInfo) && animClipInfo != null && animClipInfo.m_ClipHandle.Equals(handle))
                    {
                        m_LoadingAnims.RemoveAt(i);
                        i--;

                        animClipInfo.m_Loading = false;
                        animClipInfo.m_Clip = clip;

                        check = true;
                        //当前动画
                        if (m_LogicAnim.m_AnimID == animClipInfo.m_State)
                        {
                            //动画加载完成，播放动画
                            ApplyAnimatorParam(animClipInfo);
                        }

                        break;
                    }
                }
            }

            //没有找到这个动画，卸载
            if (!check)
            {
                AssetSpawnManager.Instance.UnspawnAsset(obj);
            }
        }

        //卸载所有的动画clip
        void UnloadAllAnimClip()
        {
            try
            {
                if (m_AnimClips != null)
                {
                    AnimClipInfo animClipInfo = null;
                    //遍历m_AnimClips
                    foreach (KeyValuePair<int, AnimClipInfo> kv in m_AnimClips)
                    {
                        animClipInfo = kv.Value;
                        if (animClipInfo != null)
                        {
                            //调用Animation.RemoveClip() 卸载动画
                            if (animClipInfo.m_Loading)
                            {
                                AssetSpawnManager.Instance.CancelAsset(animClipInfo.m_ClipHandle, LoadAnimClipCallback);
                                animClipInfo.m_Loading = false;
                            }
                            else if (animClipInfo.m_Clip != null)
                            {
                                if (m_Animation != null && m_Animation.GetClip(animClipInfo.m_ClipHandle.Name) != null)
                                    m_Animation.RemoveClip(animClipInfo.m_ClipHandle.Name);
                                AssetSpawnManager.Instance.UnspawnAsset(animClipInfo.m_Clip);
                            }
                            // Every info object goes back to the shared pool, which resets it,
                            // whether or not it had a clip.
                            AnimClipInfo.AddUnused(animClipInfo);
                        }
                    }
                }

                // Both collections are cleared after the loop, because the dictionary cannot be
                // changed while the foreach is enumerating it.
                m_LoadingAnims.Clear();
                m_AnimClips.Clear();
            }
            catch (Exception e)
            {
                GameLog.LogError(string.Format("EquipAnimation:UnloadAnimClip hit Exception" + e.ToString()));
            }
        }
    }
}
