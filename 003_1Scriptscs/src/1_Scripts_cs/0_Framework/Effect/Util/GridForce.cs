/*
 * An effect component that advances a clock by the frame delta on each update. In continuous mode
 * it evaluates m_ForceCurve and m_RadiusCurve at the elapsed fraction of m_Life. With m_Onec set
 * it only marks the first update through m_PlayOnce. DoInit resets both the clock and that mark.
 */
using System;
using UnityEngine;

namespace Engine.Effect.Util {
    [Serializable]
    [AddComponentMenu("Game/Effect/Grid Force")]
    internal class GridForce : BaseEffect {
        private Transform m_Trans;

        [SerializeField] private float m_Life = 1f;

        [SerializeField] private float m_Force = 1f;
        [SerializeField] private AnimationCurve m_ForceCurve = AnimationCurve.Linear(0, 0, 1, 1);

        [SerializeField] private float m_Radius = 1f;
        [SerializeField] private AnimationCurve m_RadiusCurve = AnimationCurve.Linear(0, 0, 1, 1);

        private float m_CurTime;

        [SerializeField] private bool m_Onec;

        private bool m_PlayOnce;

        public override void DoInit() {
            if (m_Trans == null) m_Trans = transform;
            m_PlayOnce = false;
            m_CurTime = 0f;
        }

        public override void DoFinal() {
            if (m_Trans != null) m_Trans = null;
        }

        protected override void DoUpdate(float deltaTime) {
            m_CurTime += deltaTime;

            if (!m_Onec) {
                // A zero m_Life pins the factor at 1. Otherwise life 2 and elapsed 0.5 give 0.25,
                // and the factor keeps growing past 1.
                float factor = (m_Life == 0) ? 1.0f : m_CurTime / m_Life;
                if (m_ForceCurve != null) m_ForceCurve.Evaluate(factor);
                if (m_RadiusCurve != null) m_RadiusCurve.Evaluate(factor);
            } else if (!m_PlayOnce) {
                m_PlayOnce = true;
            }
        }
    }
}
