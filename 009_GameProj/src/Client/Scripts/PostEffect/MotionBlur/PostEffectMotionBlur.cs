/*
 * Keeps a persistent render texture across frames and blends each new camera frame into it, then
 * shows that texture as the output. Init creates the material and disables the component if the
 * material cannot be made or its shader is unsupported. Final destroys both the material and the
 * accumulation texture.
 */
using UnityEngine;

namespace Engine.PostEffect
{
    public class PostEffectMotionBlur : PostEffectBase
    {
        private RenderTexture m_AccumTexture;
        private Shader m_ShaderMotion;
        private Material m_MaterialMotion;

        /// <summary>
        /// Public so it can be set from the inspector or other code; it is clamped to 0..0.92 on
        /// every rendered frame, overwriting larger values.
        /// </summary>
        public float m_BlurAmount = 0.8f;

        protected override void Init()
        {
            m_ShaderMotion = Engine.Resource.CoreRes.GetShader("Game/PostEffect/motion_blur");
            m_MaterialMotion = new Material(m_ShaderMotion);

            if(m_MaterialMotion)
            {
                if (!m_MaterialMotion.shader.isSupported)
                {
                    Debug.LogWarning("@ [PostEffectMotionBlur] shader not support!");
                    enabled = false;
                    return;
                }
            }
            else
            {
                Debug.LogWarning("@ [PostEffectMotionBlur] material create error!");
                enabled = false;
            }
        }

        protected override void Final()
        {
            if(m_MaterialMotion)
            {
                DestroyImmediate(m_MaterialMotion);
                m_MaterialMotion = null;
            }

            if(m_AccumTexture)
            {
                DestroyImmediate(m_AccumTexture);
                m_AccumTexture = null;
            }
        }

        protected override void Tick(float deltaTime)
        {

        }

        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            // Create the accumulation texture
            if (m_AccumTexture == null || m_AccumTexture.width != source.width || m_AccumTexture.height != source.height)
            {
                if(m_AccumTexture!=null)
                {
                    DestroyImmediate(m_AccumTexture);
                    m_AccumTexture = null;
                }

                m_AccumTexture = new RenderTexture(source.width, source.height, 0);
                m_AccumTexture.hideFlags = HideFlags.HideAndDontSave;
                // Seeding with the current frame keeps the first blend after creation or a resize
                // from mixing in empty content; the earlier history is lost.
                Graphics.Blit(source, m_AccumTexture);
            }

            m_BlurAmount = Mathf.Clamp(m_BlurAmount, 0.0f, 0.92f);

            // Prepare and render the accumulation frame
            m_MaterialMotion.SetTexture("_MainTex", m_AccumTexture);
            // The shader receives 1 minus the blur amount: the default 0.8 gives 0.2, and the 0.92
            // cap keeps it at 0.08 or more.
            m_MaterialMotion.SetFloat("_AccumOrig", 1.0f - m_BlurAmount);

            // The accumulation texture is deliberately drawn into without clearing. This call
            // tells Unity the retained contents are expected, which avoids its restore warning on
            // platforms that discard render texture contents.
            m_AccumTexture.MarkRestoreExpected();
            // Draws the new frame into the accumulation texture through the material, so the
            // result depends on what the texture held from earlier frames.
            Graphics.Blit(source, m_AccumTexture, m_MaterialMotion);

            // Render accumulated frame
            Graphics.Blit(m_AccumTexture, destination);
        }
    }
}
