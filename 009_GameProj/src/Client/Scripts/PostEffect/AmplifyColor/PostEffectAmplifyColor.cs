/*
 * Applies a color lookup table (LUT) to the camera image. Init builds the material from the shared
 * shader and, if the material is usable, requests the default LUT by name. SetLutTex sends an
 * asynchronous request through AssetSpawnManager. OnTexLoaded stores the result, first releasing
 * the texture already held when the name changes. UnloadTexture either returns the loaded texture
 * or cancels the request under the stored name, and Final calls it before destroying the material.
 * OnRenderImage checks the LUT each frame and either copies the frame unchanged or blits it
 * through the material with the LUT bound.
 */
using System;

using UnityEngine;
using Engine.Resource;

namespace Engine.PostEffect
{
    public class PostEffectAmplifyColor : PostEffectBase
    {
        /// <summary>
        /// Resource name of the LUT that Init requests for every new instance.
        /// </summary>
        public static string ms_DefaultLut = "color_c_4";
        public static string ms_Shader = "Game/PostEffect/amplify_color_base";

        /// <summary>
        /// Filled only by OnTexLoaded; while it is null, OnRenderImage copies the frame through
        /// unchanged.
        /// </summary>
        [SerializeField]
        private Texture2D m_LutTexture;

        /// <summary>
        /// Name of the LUT currently held; empty means nothing is held. It is set only when a load
        /// completes, not when a request is made.
        /// </summary>
        private string m_TexName = string.Empty;

        private Shader shaderBase;
        private Material materialBase;


        public Texture2D LutTexture
        {
            get { return m_LutTexture; }
        }

        protected override void Init()
        {
            shaderBase = Engine.Resource.CoreRes.GetShader(ms_Shader);

            materialBase = new Material(shaderBase);

            // If the shader is missing or unsupported, the component disables itself and never
            // requests a LUT.
            if (!CheckMaterialAndShader(materialBase, "BaseMaterial"))
            {
                enabled = false;
                return;
            }

            SetLutTex(ms_DefaultLut);
        }

        protected override void Final()
        {
            UnloadTexture();
            if (materialBase != null)
            {
                DestroyImmediate(materialBase);
                materialBase = null;
            }
        }

        public void SetLutTex(string name)
        {
            // A request is skipped only when the name matches the loaded LUT; the old texture
            // stays in use until the new one arrives.
            if (m_TexName != name)
            {
                ResHandle handle = ResHandle.CreateResHandle(name, EResType.Erestype_PostEffectTexture);

                // Loading is asynchronous, so OnTexLoaded receives the handle and object, possibly
                // on a later frame.
                AssetSpawnManager.Instance.SpawnAsset(handle, OnTexLoaded);
            }
           
        }

        private void UnloadTexture()
        {
            // With no stored name there is neither a loaded texture nor a tracked request, so
            // nothing is released.
            if (!string.IsNullOrEmpty(m_TexName))
            {
                // A held texture is returned to the spawn manager; otherwise the request under the
                // stored name and this callback is cancelled.
                if(m_LutTexture != null)
                {
                    AssetSpawnManager.Instance.UnspawnAsset(m_LutTexture);
                }
                else
                    AssetSpawnManager.Instance.CancelAsset(ResHandle.CreateResHandle(m_TexName, EResType.Erestype_PostEffectTexture), OnTexLoaded);

                m_LutTexture = null;
                m_TexName = string.Empty;
            }
        }

        private void OnTexLoaded(ResHandle handle, UnityEngine.Object obj)
        {
            // Switching to a different LUT releases the previous one first, so only one LUT is
            // held at a time.
            if (m_TexName != handle.Name)
            {
                this.UnloadTexture();
            }

            m_TexName = handle.Name;

            // A result that is not a texture leaves m_LutTexture null while the name is still
            // recorded, so rendering falls back to a plain copy.
            m_LutTexture = obj as Texture2D;

            if(m_LutTexture!=null)
            {
                // The texture is still used when it has mips; only a warning is logged.
                if (m_LutTexture.mipmapCount > 1)
                {
                    Debug.LogWarning("@ [PostEffectAmplifyColor] Please disable \"Generate Mip Maps\" import settings on all LUT textures to avoid visual glitches. Change Texture Type to \"Advanced\" to access Mip settings.");
                }
            }
        }

        protected override void Tick(float deltaTime)
        {

        }

        bool CheckSupport()
        {
            if (!SystemInfo.supportsImageEffects || !SystemInfo.supportsRenderTextures)
            {
                return false;
            }

            return true;
        }

        bool CheckMaterialAndShader(Material material, string name)
        {
            if (material == null || material.shader == null)
            {
                Debug.LogError("@ [PostEffectAmplifyColor] Error creating " + name + " material. Effect disabled.");
                return false;
            }

            if (!material.shader.isSupported)
            {
                Debug.LogError("@ [PostEffectAmplifyColor] " + name + " shader not supported on this platform. Effect disabled.");
                return false;
            }

            material.hideFlags = HideFlags.HideAndDontSave;
            return true;
        }

        public static bool ValidateLutDimensions(Texture2D lut)
        {
            // A null LUT counts as valid here; OnRenderImage checks for null separately.
            bool valid = true;
            if (lut != null)
            {
                // The LUT must be a strip of square slices whose width divided by its height
                // equals its height. For example, 1024x32 gives 1024/32 = 32 and passes, while
                // 512x32 gives 16 and fails.
                if ((lut.width / lut.height) != lut.height)
                {
                    Debug.LogWarning("@ [AmplifyColor] Lut " + lut.name + " has invalid dimensions.");
                    valid = false;
                }
                else if (lut.anisoLevel != 0)
                {
                    // Turning off anisotropic filtering changes the LUT texture itself, not a
                    // copy.
                    lut.anisoLevel = 0;
                }
            }

            return valid;
        }

        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            bool bValid = PostEffectAmplifyColor.ValidateLutDimensions(m_LutTexture);

            // A missing or misshaped LUT still writes destination, using a plain copy.
            if (!bValid || m_LutTexture == null)
            {
                Graphics.Blit(source, destination);
                return;
            }

            Camera current = GetComponent<Camera>();

            // HDR cameras use pass 1 and others use pass 0.
            int pass = (current.hdr) ? 1 : 0;

            materialBase.SetTexture("_RgbTex", m_LutTexture);

            Graphics.Blit(source, destination, materialBase, pass);
        }
    }
}
