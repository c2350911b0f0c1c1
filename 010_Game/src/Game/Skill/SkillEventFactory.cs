/*
 * Keeps one shared instance of each skill event type under its name. The registry is created on
 * the first GetInstance call, which registers 13 built-in types. RegisterEvent can add more later
 * but never replaces a name. GetEventReader returns the registered instance itself after calling
 * InitAsMaker on it, so every caller asking for the same name gets the same object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Skill
{
    public class SkillEventFactory
    {
        /// <summary>
        /// Exposes the live dictionary, so callers can change the registry directly.
        /// </summary>
        public Dictionary<string, SkillEventBase> Events
        {
            get { return m_AllEvents; }
        }

        private static SkillEventFactory ms_Instance;
        private Dictionary<string, SkillEventBase> m_AllEvents = new Dictionary<string, SkillEventBase>();

        private SkillEventFactory()
        {
        }

        public static SkillEventFactory GetInstance()
        {
            if (ms_Instance == null)
            {
                ms_Instance = new SkillEventFactory();
                ms_Instance.RegisterEvent(EffectPlay.Name, new EffectPlay());
                ms_Instance.RegisterEvent(SetAnimState.Name, new SetAnimState());
                ms_Instance.RegisterEvent(HideEvent.Name, new HideEvent());
                ms_Instance.RegisterEvent(PlayAudio.Name, new PlayAudio());
                ms_Instance.RegisterEvent(MoveEvent.Name, new MoveEvent());
                ms_Instance.RegisterEvent(ShakeEvent.Name, new ShakeEvent());
                ms_Instance.RegisterEvent(TimesEvent.Name, new TimesEvent());
                ms_Instance.RegisterEvent(CastMissile.Name, new CastMissile());
                ms_Instance.RegisterEvent(DarkSceneEvent.Name, new DarkSceneEvent());
                ms_Instance.RegisterEvent(UIEvent.Name, new UIEvent());
                ms_Instance.RegisterEvent(CameraEvent.Name, new CameraEvent());
                ms_Instance.RegisterEvent(TargetAnim.Name, new TargetAnim());
                ms_Instance.RegisterEvent(LuaEvent.Name, new LuaEvent());
            }
            return ms_Instance;
        }

        /// <summary>
        /// A duplicate name is rejected with a warning and false, and the first registration stays.
        /// </summary>
        public bool RegisterEvent(string name, SkillEventBase skillEvent)
        {
            if (m_AllEvents.ContainsKey(name))
            {
                Debug.LogWarning("AllSkillEvents::RegisterEvent has contain event named " + name);
                return false;
            }

            m_AllEvents.Add(name, skillEvent);
            return true;
        }

        /// <summary>
        /// An unknown name gives null, and InitAsMaker is not called.
        /// </summary>
        public static SkillEventBase GetEventReader(string name)
        {
            SkillEventBase evt = GetInstance().GetEvent(name);
            if (evt != null)
                evt.InitAsMaker();
            return evt;
        }

        public bool HasEvent(string name)
        {
            return m_AllEvents.ContainsKey(name);
        }

        /// <summary>
        /// Gives null for an unknown name instead of letting the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        public SkillEventBase GetEvent(string name)
        {
            if (!HasEvent(name))
            {
                return null;
            }

            return m_AllEvents[name];
        }
    }
}
