/*
 * Fades a full-screen blend in or out by ramping an intensity value passed to the screen blend
 * shader. Init prepares the material and then leaves the component disabled. SetBlendDetail resets
 * the intensity to the start of the fade and enables the component. Tick, driven by the base
 * Update, moves the intensity by one step at most every 0.03 seconds of real time. It disables the
 * component once the intensity passes 0 or 1. OnRenderImage applies the material only while a fade
 * is running.
 */
using UnityEngine;

namespace Engine.PostEffect
{
    public class PostEffectScreenBlend : PostEffectBase
    {
        public enum BlendType
        {
            Additive,
            AlphaBlend
        };

        /// <summary>
        /// Minimum real-time gap between intensity steps, independent of Time.timeScale.
        /// </summary>
        private const float m_UpdateTime = 0.03f;

        private static string ms_ShaderName = "Game/PostEffect/screen_blend"; 

        private Material m_ScreenBlendMat;
        private Shader m_ScreenBlendSh;

        public BlendType m_BlendType;

        public float m_Intensity = 1f;

        /// <summary>
        /// Holds the realtimeSinceStartup value of the last step, not a frame delta.
        /// </summary>
        private float m_DeltaTime;

        /// <summary>
        /// True only from SetBlendDetail until a fade ends; both stepping and rendering check it.
        /// </summary>
        private bool m_IsRun;

        private bool m_IsUp = true;

        private float m_Step = 0.05f;

        protected override void Init()
        {
            m_ScreenBlendSh = Resource.CoreRes.GetShader(ms_ShaderName);
            if (m_ScreenBlendSh == null)
            {
                Debug.LogError("@ PostEffectScreenBlend.Init(), can't find shader in resource!"+name);
                enabled = false;
                return;
            }

            if (!m_ScreenBlendSh.isSupported)
            {
                Debug.LogWarning("@ PostEffectScreenBlend.Init(), shader is't support on this device!");
                enabled = false;
                return;
            }

            m_ScreenBlendMat = new Material(m_ScreenBlendSh);
            if (m_ScreenBlendMat == null)
            {
                Debug.LogError("@ PostEffectScreenBlend.Init(), material create error!");
                enabled = false;
                return;
            }
            m_ScreenBlendMat.hideFlags = HideFlags.HideAndDontSave;

            // The effect stays off until SetBlendDetail enables it.
            enabled = false;
        }

        protected override void Final()
        {
            m_IsRun = false;
            m_ScreenBlendMat = null;
            m_ScreenBlendSh = null;
        }

        protected override void Tick(float deltaTime)
        {
            if (!m_IsRun)
            {
                return;
            }

            // Uses real time, so the fade keeps its pace when the game is slowed. With step 0.05 a
            // full fade takes about 20 steps, which is at least about 0.6 seconds.
            if (Time.realtimeSinceStartup - m_DeltaTime < m_UpdateTime)
            {
                return;
            }

            if (m_IsUp)
            {
                m_Intensity += m_Step;
            }
            else
            {
                m_Intensity -= m_Step;
            }

            // Overshoot is clamped and the component turns itself off, which also stops
            // OnRenderImage from being called.
            if (m_Intensity > 1.0f)
            {
                m_Intensity = 1.0f;
                enabled = false;
                m_IsRun = false;
            }
            else if (m_Intensity < 0f)
            {
                m_Intensity = 0f;
                enabled = false;
                m_IsRun = false;
            }

            m_DeltaTime = Time.realtimeSinceStartup;
        }

        #region NSTBD Function
        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (!m_IsRun)
            {
                // Outside a fade the frame is copied unchanged.
                Graphics.Blit(source, destination);
                return;
            }

            if (m_ScreenBlendMat != null)
            {
                m_ScreenBlendMat.SetFloat("_Global_Intensity", m_Intensity);
                Graphics.Blit(source, destination, m_ScreenBlendMat);
            }
        }

        #endregion

        public void SetBlendDetail(bool isUp, float step)
        {
            // Out-of-range steps such as 0.005 or 1.5 are rejected and leave the current fade
            // unchanged.
            if(step < 0.01f || step > 1.0f)
            {
                Debug.LogWarning("@ PostEffectScreenBlend.SetBlendDetail(...), step out of range (0.01, 1.0)!");
                return;
            }

            m_IsUp = isUp;
            m_Step = step;

            // A fade always restarts from its start value, even if one is already running: 0 when
            // fading up and 1 when fading down.
            if (m_IsUp)
            {
                m_Intensity = 0f;
            }
            else
            {
                m_Intensity = 1.0f;
            }

            m_IsRun = true;
            enabled = true;
        }
    }
}
