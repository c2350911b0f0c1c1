/*
 * Lets glow be toggled from the inspector, also in edit mode. Start pushes the serialized flag to
 * PostEffectManager, and Update pushes it again whenever it differs from the last value sent.
 */
using UnityEngine;

namespace Engine.PostEffect
{
    [ExecuteInEditMode]
    public class PostEffectTrigger : MonoBehaviour
    {
        [SerializeField]
        private bool m_EnableGlow = true;

        private bool m_PreEnableGlow = true;

        void Start()
        {
            UpdateTrigger(EPostEffectType.Glow);
        }

        void Update()
        {
            if (m_EnableGlow != m_PreEnableGlow)
            {
                UpdateTrigger(EPostEffectType.Glow);
            }
        }

        private void UpdateTrigger(EPostEffectType eType)
        {
            switch (eType)
            {
                case EPostEffectType.Glow:
                    // Recording the value before sending keeps Update from resending it every
                    // frame.
                    m_PreEnableGlow = m_EnableGlow;
                    PostEffectManager.Instance.SetPostEffectState(EPostEffectType.Glow, m_EnableGlow);
                    break;
                default:
                    break;
            }
        }
    }
}
