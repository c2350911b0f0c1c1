/*
 * Adds a glow by blurring a quarter-size copy of the frame and compositing it over the original
 * image. Init looks up three shaders. Reading each material property creates that material on
 * first use, so Init's support checks also build the materials. Any missing or unsupported shader
 * disables the component. OnRenderImage clamps the settings, downsamples, and runs the cone-tap
 * blur repeatedly through temporary render textures. It then copies the frame to the output and
 * draws the blurred result over it. Final destroys whichever materials were created.
 */
using UnityEngine;

namespace Engine.PostEffect
{
    public class PostEffectGlow : PostEffectBase
    {
        /// <summary>
        /// Clamped to 0..10 when rendering. It sets the composite alpha up to 1 and raises the blur
        /// alpha above 1.
        /// </summary>
        [SerializeField]
        private float m_GlowIntensity = 0.05f;

        /// <summary>
        /// Number of blur passes, clamped to 0..30; with 0 the downsampled frame is composited
        /// without blurring.
        /// </summary>
        [SerializeField]
        private int m_BlurIterations = 2;

        /// <summary>
        /// Clamped to 0.5..1; the tap offset widens by this much per iteration.
        /// </summary>
        [SerializeField]
        private float m_BlurSpread = 1f;

        private Shader m_CompositeShader;
        private Material m_CompositeMaterial;

        private Shader m_BlurShader;
        private Material m_BlurMaterial;

        private Shader m_DownsampleShader;
        private Material m_DownsampleMaterial;

        protected override void Init()
        {
            m_CompositeShader = Engine.Resource.CoreRes.GetShader("Game/PostEffect/glow_compose");
            m_BlurShader = Engine.Resource.CoreRes.GetShader("Game/PostEffect/glow_cone_tap");
            m_DownsampleShader = Engine.Resource.CoreRes.GetShader("Game/PostEffect/glow_downsample");

            // Unity's bool conversion treats a missing shader as false, so the material properties
            // are only read once all three shaders exist.
            if (m_CompositeShader && m_BlurShader && m_DownsampleShader)
            {
                if (!CompositeMaterial.shader.isSupported)
                {
                    enabled = false;
                }

                if (!BlurMaterial.shader.isSupported)
                {
                    enabled = false;
                }

                if (!DownsampleMaterial.shader.isSupported)
                {
                    enabled = false;
                }
            }
            else
            {
                enabled = false;
                Debug.Log("@ Missing shader for glow!");
            }
        }

        protected override void Final()
        {
            if (m_CompositeMaterial)
            {
                DestroyImmediate(m_CompositeMaterial);
            }

            if (m_BlurMaterial)
            {
                DestroyImmediate(m_BlurMaterial);
            }

            if(m_DownsampleMaterial)
            {
                DestroyImmediate(m_DownsampleMaterial);
            }
        }

        protected override void Tick(float deltaTime)
        {

        }

        #region 高斯模糊实现
        /// <summary>
        /// 四次线性采样
        /// </summary>
        public void FourTapCone(RenderTexture source, RenderTexture dest, int iteration)
        {
            // Offsets grow with each pass so later passes reach further. With spread 1, iteration
            // 0 uses 0.5, iteration 1 uses 1.5 and iteration 2 uses 2.5.
            float off = 0.5f + iteration * m_BlurSpread;

            // Four diagonal taps at the same distance are passed to the blur material, whose
            // shader decides their weighting.
            Graphics.BlitMultiTap(source, dest, BlurMaterial,
                new Vector2(off, off),
                new Vector2(-off, off),
                new Vector2(off, -off),
                new Vector2(-off, -off));
        }

        /// <summary>
        /// 下采样优化
        /// </summary>
        private void DownSample4x(RenderTexture source, RenderTexture dest)
        {
            Graphics.Blit(source, dest, DownsampleMaterial);
        }
        #endregion

        #region NSTBD Function
        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            m_GlowIntensity = Mathf.Clamp(m_GlowIntensity, 0.0f, 10.0f);
            m_BlurIterations = Mathf.Clamp(m_BlurIterations, 0, 30);
            m_BlurSpread = Mathf.Clamp(m_BlurSpread, 0.5f, 1.0f);

            // Integer division; for example, 1920x1080 gives a 480x270 working size.
            int rtW = source.width / 4;
            int rtH = source.height / 4;
           
            int curIterations = m_BlurIterations;

            // Each temporary texture is released once the next one holds the result, so at most
            // two are held at a time. The last one is released after compositing.
            RenderTexture currentDest = RenderTexture.GetTemporary(rtW, rtH, 0);
            DownSample4x(source, currentDest);

            // Intensities up to 1 give strength 0 and a blur alpha of 0.25. Above 1 the alpha
            // rises: intensity 3 gives (3-1)/4 = 0.5 and an alpha of 0.75, and 5 or more gives
            // 1.25.
            float strength = Mathf.Clamp01((m_GlowIntensity - 1f) / 4);
            BlurMaterial.color = new Color(1f, 1f, 1f, 0.25f + strength);

            for (int iterator = 0; iterator < curIterations; iterator++)
            {
                RenderTexture rt = RenderTexture.GetTemporary(rtW, rtH, 0);

                FourTapCone(currentDest, rt, iterator);

                RenderTexture.ReleaseTemporary(currentDest);

                currentDest = rt;
            }

            // The unmodified frame is written first so the composite pass draws into a destination
            // that already holds the image.
            Graphics.Blit(source, destination);

            BlitGlow(currentDest, destination);

            RenderTexture.ReleaseTemporary(currentDest);
        }

        public void BlitGlow(RenderTexture source, RenderTexture dest)
        {
            // Composite alpha is the intensity clamped to 0..1, for example 0.05 at the default
            // setting.
            CompositeMaterial.color = new Color(1f, 1f, 1f, Mathf.Clamp01(m_GlowIntensity));
            Graphics.Blit(source, dest, CompositeMaterial);
        }

        #endregion

        #region 访问器
        protected Material CompositeMaterial
        {
            get
            {
                // Created on first read so Init can test shader support through the material; this
                // relies on the shader field already being set.
                if(m_CompositeMaterial == null)
                {
                    m_CompositeMaterial = new Material(m_CompositeShader);
                    m_CompositeMaterial.hideFlags = HideFlags.HideAndDontSave;
                }

                return m_CompositeMaterial;
            }
        }

        protected Material BlurMaterial
        {
            get
            {
                if (m_BlurMaterial == null)
                {
                    m_BlurMaterial = new Material(m_BlurShader);
                    m_BlurMaterial.hideFlags = HideFlags.HideAndDontSave;
                }

                return m_BlurMaterial;
            }
        }

        protected Material DownsampleMaterial
        {
            get
            {
                if (m_DownsampleMaterial == null)
                {
                    m_DownsampleMaterial = new Material(m_DownsampleShader);
                    m_DownsampleMaterial.hideFlags = HideFlags.HideAndDontSave;
                }

                return m_DownsampleMaterial;
            }
        }

        public float Intensity
        {
            get
            {
                return m_GlowIntensity;
            }

            set
            {
                m_GlowIntensity = value;
            }
        }
        #endregion
    }
}
