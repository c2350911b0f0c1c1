/*
 * Subclasses get a lifecycle driven by Unity messages. OnEnable and Start each call Init, which
 * sets the initialized and playing flags and calls DoInit, so DoInit runs twice when a component
 * first becomes active. Update and LateUpdate pass on the frame delta only while both flags are
 * set. OnDestroy calls Final, which clears both flags before calling DoFinal.
 */
using UnityEngine;

namespace Engine.Effect {
    public abstract class BaseEffect : MonoBehaviour {
        private bool m_IsInit;
        private bool m_IsPlaying;

        public abstract void DoInit();
        public abstract void DoFinal();
        protected abstract void DoUpdate(float deltaTime);

        private void OnEnable() {
            Init();
        }

        private void Start() {
            Init();
        }

        private void Update() {
            if (m_IsInit && m_IsPlaying) DoUpdate(Time.deltaTime);
        }

        private void LateUpdate() {
            if (m_IsInit && m_IsPlaying) DoLateUpdate(Time.deltaTime);
        }

        private void OnDisable() {
            DoStop();
        }

        private void OnDestroy() {
            Final();
        }

        public void Play() {
            m_IsPlaying = true;
        }

        public void Stop() {
            m_IsPlaying = false;
        }

        /// <summary>
        /// Identical to Stop: both only clear the playing flag, which Play or the next Init sets
        /// again.
        /// </summary>
        public void Pause() {
            m_IsPlaying = false;
        }

        private void Init() {
            m_IsInit = true;
            m_IsPlaying = true;
            DoInit();
        }

        private void Final() {
            m_IsInit = false;
            m_IsPlaying = false;
            DoFinal();
        }

        protected virtual void DoStop() {
        }

        protected virtual void DoLateUpdate(float deltaTime) {
        }
    }
}
