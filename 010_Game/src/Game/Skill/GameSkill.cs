/*
 * Plays one skill instance over time by walking the event lists of its SkillInfo. Init binds the
 * caster, the data and an end callback. Cast decides whether close-up events run and enters list 0
 * through StartNextEvents. Each Update then advances the skill and event clocks, starts Waiting
 * events whose Delay has passed, updates Doing ones and preloads those that are due soon. When the
 * event clock reaches the list length, leftover Doing events are stopped and the events-end hook
 * fires; then the next list starts or, once the index reaches EventListCount, the end callback
 * runs once. Final stops a still-running list and clears the instance for another Init, and the
 * static settings are shared by every instance.
 */
using System;
using System.Collections.Generic;
using Engine.Resource;
using UnityEngine;

namespace Game.Skill
{
    /// <summary>
    /// Chooses how Cast sets IsCloseUp; the mode in use is the static GameSkill.CloseUpType, shared
    /// by all skills.
    /// </summary>
    public enum ECloseUpType
    {
        ForceOpen = 0, // 强制播特写
        ForceClose = 1, // 强制不播
        Chance = 2, // 按Index的几率播
        CustomChance = 3, // 按自定义几率播
    }

    public class GameSkill
    {
        /// <summary>
        /// Defaults to Chance and is read on every Cast, so a change affects skills cast
        /// afterwards, not ones already playing.
        /// </summary>
        public static ECloseUpType CloseUpType
        {
            get { return ms_CloseUpType; }
            set { ms_CloseUpType = value; }
        }

        /// <summary>
        /// Percentage compared against Random.Range(0, 100) in CustomChance mode: 100 always passes
        /// and 0 never does.
        /// </summary>
        public static int CustomChance
        {
            get { return ms_CustomChance; }
            set { ms_CustomChance = value; }
        }

        /// <summary>
        /// Events whose Delay is at most this many seconds are loaded by Preload and
        /// GetPreloadResHanldes before the skill starts; later ones wait for Update.
        /// </summary>
        public static float RuntimePreloadDelay
        {
            get { return ms_RuntimePreloadDelay; }
            set { ms_RuntimePreloadDelay = value; }
        }

        /// <summary>
        /// Lead time for on-demand preload in Update: an event with Delay 1.2 and the default 0.5
        /// is preloaded once the event clock reaches 0.7.
        /// </summary>
        public static float PreloadPrevTime
        {
            get { return ms_PreloadPrevTime; }
            set { ms_PreloadPrevTime = value; }
        }

        // public
        public int ResID
        {
            get
            {
                // Gives SkillInfo.ms_InvalidID while no data is bound, that is, before Init or
                // after Final.
                if (m_Info == null)
                {
                    return SkillInfo.ms_InvalidID;
                }
                return m_Info.ID;
            }
        }

        /// <summary>
        /// Not touched by Init or Final; it is only passed on to ms_OnFFTimeOut.
        /// </summary>
        public int LogicID
        {
            get { return m_LogicID; }
            set { m_LogicID = value; }
        }

        /// <summary>
        /// Set by Init; Final resets it to GameConst.ms_InvalidCharacterID.
        /// </summary>
        public int Caster
        {
            get { return m_CasterID; }
        }

        /// <summary>
        /// Stays -1 until Cast; StartNextEvents raises it by one per list, so it equals
        /// EventListCount after the last list ends.
        /// </summary>
        public int CurEventListIndex
        {
            get { return m_EventListIndex; }
        }

        public int EventListCount
        {
            get { return m_EventListCount; }
        }

        /// <summary>
        /// Reset to 0 by both Init and Final, and not read anywhere else here.
        /// </summary>
        public int UerData { get; set; }

        /// <summary>
        /// Percentage taken from the data, or 100 when no data is bound; in CustomChance mode only
        /// whether it is above 0 matters.
        /// </summary>
        public int CloseUpChance
        {
            get
            {
                if (m_Info != null)
                {
                    return m_Info.m_CloseUpChance;
                }
                return 100;
            }
        }

        /// <summary>
        /// Cast decides this value; setting it later changes which CloseUp events Update runs and
        /// which list length ends the list.
        /// </summary>
        public bool IsCloseUp
        {
            get { return m_IsCloseUp; }
            set { m_IsCloseUp = value; }
        }

        /// <summary>
        /// Seconds since Init, advanced by Update and FastForward; unlike the event clock it is not
        /// reset per list.
        /// </summary>
        public float SkillTime
        {
            get { return m_SkillTime; }
        }

        /// <summary>
        /// The array passed to Cast, stored by reference as given.
        /// </summary>
        public int[] TargetIDs
        {
            get { return m_TargetIDs; }
        }

        // private
        private int m_CasterID;
        private int m_LogicID;
        private SkillInfo m_Info;
        private int m_EventListCount;
        private float m_SkillTime;
        /// <summary>
        /// Seconds since the current list started; StartNextEvents resets it, and it is compared
        /// with each event's Delay.
        /// </summary>
        private float m_EventTime;
        private int[] m_TargetIDs;
        /// <summary>
        /// Called when the last list ends, then cleared so it cannot run twice.
        /// </summary>
        private Action<GameSkill> m_EndCallback;
        /// <summary>
        /// -1 means no list has been entered yet, which is what Cast expects.
        /// </summary>
        private int m_EventListIndex = -1;
        /// <summary>
        /// Fast-forward target in skill seconds; a value of 0 or below disables both FastForward
        /// and the timeout hook.
        /// </summary>
        private float m_FFTime = -1f;
        private bool m_IsCloseUp;
        private static ECloseUpType ms_CloseUpType = ECloseUpType.Chance;
        private static int ms_CustomChance = 100;
        private static float ms_RuntimePreloadDelay = 0.5f;
        private static float ms_PreloadPrevTime = 0.5f;

        #region public
        /// <summary>
        /// Binds the instance to a caster and data; the event clock and IsCloseUp are left for
        /// StartNextEvents and Cast to set. A null info only logs a warning.
        /// </summary>
        internal void Init(int casterID, SkillInfo info, Action<GameSkill> endCallback)
        {
            m_CasterID = casterID;
            m_EventListIndex = -1;
            m_SkillTime = 0f;
            m_EndCallback = endCallback;
            UerData = 0;

            m_Info = info;
            if (m_Info != null)
            {
                m_FFTime = m_Info.m_FFTime;

                m_EventListCount = info.EventListCount();
            }
            else
            {
                Debug.LogWarning("GameSkill::Init m_Info is null");
            }
        }

        /// <summary>
        /// Stops Doing events only while the index points at a real list, meaning Cast ran and the
        /// skill has not finished; for any other index StopEventList would log an error. It then
        /// clears the bindings and returns the index to -1 so a later Init and Cast start cleanly.
        /// </summary>
        internal void Final()
        {
            // 容错
            if (m_EventListIndex >= 0 && m_EventListIndex < m_EventListCount)
            {
                StopEventList();
            }

            UerData = 0;
            m_EndCallback = null;
            m_EventListCount = 0;
            m_Info = null;
            m_EventListIndex = -1;
            m_CasterID = Common.GameConst.ms_InvalidCharacterID;
        }

        /// <summary>
        /// Overrides the data's FFTime for this run; the next Init reloads it from the data.
        /// </summary>
        public void SetFastForwardTime(float time)
        {
            m_FFTime = time;
        }

        /// <summary>
        /// Jumps both clocks to the fast-forward time in one step; for example, FFTime 3 with
        /// SkillTime 1.2 gives a 1.8 s jump. Waiting events that are now due are marked Stop
        /// without running, and Doing events get the whole jump in a single UpdateEvent call.
        /// Because SkillTime then equals FFTime, the Update(0) at the end checks the list end
        /// without firing the timeout hook. Nothing happens when FFTime is 0 or below or has
        /// already been reached.
        /// </summary>
        public void FastForward()
        {
            if (m_FFTime <= 0)
            {
                return;
            }

            float time = m_FFTime - m_SkillTime;
            if (time <= 0)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogWarningFormat("skill({0}),fast forward time({1}) less then skillTime({2})", ResID, m_FFTime, m_SkillTime);
                }
                return;
            }

            m_SkillTime += time;
            m_EventTime += time;

            List<SkillEventBase> events = null;
            if (m_Info != null)
            {
                events = m_Info.GetEventList(m_EventListIndex);
            }

            if (events != null)
            {
                for (int i = 0; i < events.Count; ++i)
                {
                    SkillEventBase item = events[i];
                    if (item == null)
                    {
                        Debug.LogError(string.Format("skill({0}).eventList({1}).event({2}) is null", ResID, m_EventListIndex, i));
                        continue;
                    }

                    // Close-up-only events are skipped while the skill is not in close-up, as in
                    // Update.
                    if (!item.Enable || (!m_IsCloseUp && item.CloseUp) == true)
                    {
                        continue;
                    }

                    switch (item.State)
                    {
                        case EventState.Stop:
                            break;
                        case EventState.Waiting:
                            if (item.Delay > m_EventTime)
                            {
                                break;
                            }
                            item.State = EventState.Stop; // 快进不需要执行，只需要保证特写下的相对顺序是正确的
                            break;
                        case EventState.Doing:
                            if (!item.UpdateEvent(time))
                            {
                                item.StopEvent();
                            }
                            break;
                        default:
                            Debug.LogError("Hit Default");
                            break;
                    }
                }
            }

            // 结束状态，基本上不需要Update，但可能在Update中抛出Skill end
            Update(0);
        }

        /// <summary>
        /// Loads ahead, across every list, each enabled event that the current quality allows and
        /// that starts within RuntimePreloadDelay; it only needs m_Info, so it can run between Init
        /// and Cast.
        /// </summary>
        public void Preload()
        {
            if (m_Info == null)
            {
                return;
            }

            for (int eventListIndex = 0; eventListIndex < m_Info.EventListCount(); ++eventListIndex)
            {
                List<SkillEventBase> events = m_Info.GetEventList(eventListIndex);
                if (events != null)
                {
                    for (int i = 0; i < events.Count; ++i)
                    {
                        SkillEventBase item = events[i];
                        if (item != null &&
                           item.Enable &&
                           GameQualitySetting.IsQualityEnough(item.QualityLevel) &&
                           item.Delay <= RuntimePreloadDelay)
                        {
                            item.Preload();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same filter as Preload but adds the events' resource handles to the caller's
        /// list instead of loading; the list is not cleared first.
        /// </summary>
        public void GetPreloadResHanldes(List<ResHandle> handles)
        {
            if (m_Info == null)
            {
                return;
            }

            for (int eventListIndex = 0; eventListIndex < m_Info.EventListCount(); ++eventListIndex)
            {
                List<SkillEventBase> events = m_Info.GetEventList(eventListIndex);
                if (events != null)
                {
                    for (int i = 0; i < events.Count; ++i)
                    {
                        SkillEventBase item = events[i];
                        if (item != null &&
                           item.Enable &&
                           GameQualitySetting.IsQualityEnough(item.QualityLevel) &&
                           item.Delay <= RuntimePreloadDelay)
                        {
                            item.GetResHandle(handles);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the targets, decides close-up and enters list 0. In Chance mode with
        /// CloseUpChance 30, Random.Range(0, 100) yields 0 to 99, so close-up happens for the 30
        /// values below 30.
        /// </summary>
        public void Cast(int[] ids)
        {
            m_TargetIDs = ids;

            switch (CloseUpType)
            {
                case ECloseUpType.ForceOpen:
                    m_IsCloseUp = true;
                    break;
                case ECloseUpType.ForceClose:
                    m_IsCloseUp = false;
                    break;
                case ECloseUpType.Chance:
                    int rnd = UnityEngine.Random.Range(0, 100);
                    m_IsCloseUp = CloseUpChance > rnd;
                    break;
                case ECloseUpType.CustomChance:
                    // When the data's chance is 0, IsCloseUp keeps whatever value it had;
                    // otherwise the static CustomChance decides.
                    if (CloseUpChance > 0)
                    {
                        int rnd2 = UnityEngine.Random.Range(0, 100);
                        m_IsCloseUp = CustomChance > rnd2;
                    }
                    break;
            }

            // The index is -1 only after Init or Final, so a second Cast without them is logged
            // but still advances to the next list.
            if (m_EventListIndex != -1)
            {
                Common.GameLog.LogWarning(string.Format("Cast Skill, but m_EventListIndex isnot -1"));
            }
            StartNextEvents();
        }

        /// <summary>
        /// Checks every event for the CloseUp flag, enabled or not; null entries are skipped.
        /// </summary>
        public bool HasCloseUpEvent()
        {
            if (m_Info == null)
            {
                return false;
            }

            int eventListCount = m_Info.EventListCount();
            for (int eventListIndex = 0; eventListIndex < eventListCount; ++eventListIndex)
            {
                List<SkillEventBase> events = m_Info.GetEventList(eventListIndex);
                if (events != null)
                {
                    for (int i = 0, max = events.Count; i < max; ++i)
                    {
                        SkillEventBase item = events[i];
                        if (item != null && item.CloseUp)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Advances by t seconds. Event work only happens when t &gt; 0, but the end-of-list check
        /// runs for any t, which is why FastForward calls Update(0).
        /// </summary>
        public void Update(float t)
        {
            // Fires the timeout hook only in the frame whose step crosses FFTime: with FFTime 2,
            // SkillTime 1.9 and t 0.2 it fires, and the next frame starts at 2.1, so it does not
            // fire again.
            if (m_FFTime > 0 && m_SkillTime + t > m_FFTime && m_SkillTime <= m_FFTime)
            {
                if (SkillCallbacks.ms_OnFFTimeOut != null)
                {
                    SkillCallbacks.ms_OnFFTimeOut(Caster, LogicID);
                }
            }
            m_SkillTime += t;
            m_EventTime += t;

            List<SkillEventBase> events = null;
            if (m_Info != null)
            {
                events = m_Info.GetEventList(m_EventListIndex);
            }

            if (events != null && t > 0)
            {
                for (int i = 0; i < events.Count; ++i)
                {
                    SkillEventBase item = events[i];
                    if (item == null)
                    {
                        Debug.LogError(string.Format("skill({0}).eventList({1}).event({2}) is null", ResID, m_EventListIndex, i));
                        continue;
                    }

                    if (!item.Enable || (!m_IsCloseUp && item.CloseUp) == true)
                    {
                        continue;
                    }

                    // Events above the current quality setting are neither started nor updated and
                    // keep their current state.
                    if (!GameQualitySetting.IsQualityEnough(item.QualityLevel))
                    {
                        continue;
                    }

                    switch (item.State)
                    {
                        case EventState.Stop:
                            break;
                        case EventState.Waiting:
                            // An event due mid-frame is started and then updated by the overshoot:
                            // Delay 0.3 with the event clock at 0.35 gives UpdateEvent(0.05). A
                            // false return means it has already finished.
                            if (item.Delay <= m_EventTime)
                            {
                                item.StartEvent(this);
                                //补充上没执行部分
                                if (!item.UpdateEvent(m_EventTime - item.Delay))
                                {
                                    item.StopEvent();
                                }
                            }
                            // Preloading begins PreloadPrevTime seconds before Delay, unless
                            // Preload or an earlier frame already did it.
                            if (!item.IsPreloaded)
                            {
                                if (m_EventTime >= item.Delay - PreloadPrevTime)
                                {
                                    item.Preload();
                                }
                            }
                            break;
                        case EventState.Doing:
                            // A false return from UpdateEvent ends the event.
                            if (!item.UpdateEvent(t))
                            {
                                item.StopEvent();
                            }
                            break;
                        default:
                            Debug.LogError("Hit Default");
                            break;
                    }
                }
            }

            // The list length depends on close-up: close-up-only events lengthen it only while
            // IsCloseUp is true.
            if (m_EventTime >= GetEventListTime(m_IsCloseUp))
            {
                if (events != null)
                {
                    for (int i = 0; i < events.Count; ++i)
                    {
                        SkillEventBase item = events[i];
                        // 容错
                        if (item != null && item.State == EventState.Doing)
                        {
                            item.StopEvent();
                        }
                    }
                }

                if (SkillCallbacks.ms_OnEventsEnd != null)
                {
                    SkillCallbacks.ms_OnEventsEnd(m_CasterID, ResID, m_EventListIndex);
                }

                // Start Next Events correct order
                if (m_EventListIndex >= m_EventListCount)
                {
                    // With one list, the end of list 0 calls StartNextEvents and the index becomes
                    // 1; if the list time at index 1 is then 0, a later Update comes back here,
                    // and since 1 >= 1 the end callback runs.
                    if (m_EndCallback != null)
                    {
                        m_EndCallback(this);
                        // Cleared right after the call so further Updates cannot call it again.
                        m_EndCallback = null;
                    }
                }
                else
                {
                    StartNextEvents();
                }
            }
        }
        #endregion

        #region private
        /// <summary>
        /// Stops only the Doing events of the current list; Waiting ones keep their state.
        /// </summary>
        void StopEventList()
        {
            List<SkillEventBase> events = null;
            if (m_Info != null)
            {
                events = m_Info.GetEventList(m_EventListIndex);
            }

            if (events == null)
            {
                Debug.LogError(string.Format("Skill({0}).GetEventList({1}) faild", ResID, m_EventListIndex));
                return;
            }

            for (int i = 0; i < events.Count; ++i)
            {
                SkillEventBase item = events[i];
                if (item == null)
                {
                    Debug.LogError(string.Format("skill({0}).eventList({1}).event({2}) is null", ResID, m_EventListIndex, i));
                    continue;
                }

                if (item.State == EventState.Doing)
                {
                    item.StopEvent();
                }
            }
        }

        /// <summary>
        /// Moves to the next list and resets the event clock. The previous list is stopped only
        /// when the index is above 0, so going from 0 to 1 relies on Update having already stopped
        /// its Doing events. The begin hook gets the new index, so Cast reports 0.
        /// </summary>
        public void StartNextEvents()
        {
            if (m_EventListIndex > 0)
            {
                StopEventList();
            }

            m_EventTime = 0;
            ++m_EventListIndex;
            if (SkillCallbacks.ms_OnEventsBegin != null)
            {
                SkillCallbacks.ms_OnEventsBegin(m_CasterID, ResID, m_EventListIndex);
            }
        }

        public float GetEventListTime()
        {
            return GetEventListTime(m_IsCloseUp);
        }

        /// <summary>
        /// Casts the current index to EEventListIndex and returns 0 when no data is bound.
        /// </summary>
        public float GetEventListTime(bool closeUp)
        {
            if (m_Info != null)
            {
                return m_Info.GetEventListTime((EEventListIndex)m_EventListIndex, closeUp);
            }
            return 0f;
        }
        #endregion
    }
}
