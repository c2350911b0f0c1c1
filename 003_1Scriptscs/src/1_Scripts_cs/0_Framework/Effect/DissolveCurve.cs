/*
 * Animates the renderer material's _DissolveFactor float along m_FactorCurve. DoInit resets the
 * clock, caches the material and writes the curve's value at 0. Each update then maps the time
 * elapsed past m_DelayTime onto the curve, and the effect stops after the first update whose rate
 * exceeds 1.
 */
using UnityEngine;

namespace Engine.Effect {
    [AddComponentMenu("Game/Effect/Dissolve Curve")]
    public class DissolveCurve : BaseEffect {
        private bool m_IsStop = true;
        public AnimationCurve m_FactorCurve = AnimationCurve.Linear(0, 0, 1, 1);
        private Material m_Material;
        private float m_Time;

        public float m_DelayTime = 0f;
        public float m_DurationTime;

        public override void DoInit() {
            m_Time = 0;
            m_IsStop = false;
            if (m_Material == null) m_Material = GetComponent<Renderer>().material;

            if (m_Material != null) {
                float factor = m_FactorCurve.Evaluate(0);
                m_Material.SetFloat("_DissolveFactor", factor);
            }
        }

        public override void DoFinal() {
            if (m_Material != null) m_Material = null;
        }

        protected override void DoUpdate(float deltaTime) {
            if (m_IsStop) return;
            m_Time += deltaTime;
            // Example: delay 0.5, duration 2 and m_Time 1.5 give (1.5 - 0.5) / 2 = 0.5. While
            // m_Time is below the delay the rate is negative and nothing is written.
            float timeRate = (m_Time - m_DelayTime) / m_DurationTime;
            bool isValid = false;
            if (timeRate >= 0 && timeRate <= 1) {
                isValid = true;
            } else if (timeRate > 1) {
                isValid = true;
                m_IsStop = true;
            }

            if (m_Material != null) {
                if (isValid) {
                    var factor = m_FactorCurve.Evaluate(timeRate);
                    if (m_IsStop) factor += 0.001f;
                    m_Material.SetFloat("_DissolveFactor", factor);
                }
            }
        }
    }
}
