/*
 * Keeps one enabled flag per effect type and a reference to the scene's main camera, and turns the
 * flags into components on that camera. SetPostEffectState records a flag and immediately adds or
 * destroys the matching component; with no camera, the flag is only stored. EnterLevel picks up
 * Camera.main and reapplies the glow flag, while LeaveLevel drops the camera reference. Final and
 * Clear reset the flags without touching components already on a camera.
 */
using UnityEngine;

namespace Engine.PostEffect
{
    public class PostEffectManager : Singleton<PostEffectManager>
    {
        public Camera MainCamera
        {
            get
            {
                return m_CamMain;
            }

            set
            {
                m_CamMain = value;
            }
        }

        public void Init(int camCullingLayer, int camDepth)
        {
            // Init clears the camera reference; EnterLevel supplies a camera later.
            MainCamera = null;
        }

        public void Final()
        {
            m_EnableGlow = false;
            m_EnableColorCorrection = false;
            m_EnableMotionBlur = false;
            m_EnableScreenBlend = false;

            MainCamera = null;
        }

        public override void Clear()
        {
            m_EnableGlow = false;
            m_EnableColorCorrection = false;
            m_EnableMotionBlur = false;
            m_EnableScreenBlend = false;
        }

        public void EnterLevel()
        {
            // 查找设置场景的主摄像机
            if(Camera.main!=null)
            {
                // Only glow is reapplied to the new camera; the other stored flags take effect the
                // next time SetPostEffectState is called for them.
                MainCamera = Camera.main;

                UpdateMainCameraComponent();
            }
            else
            {
                Debug.LogWarning("@ no Main Camera in scene!");
            }

        }

        public void LeaveLevel()
        {
            // Only the reference is dropped; effect components stay on the old camera object.
            if (MainCamera != null)
            {
                MainCamera = null;
            }
        }

        public void Update()
        {

        }

        private void UpdatePostEffectComponent(EPostEffectType peType,bool isEnable)
        {
            // Without a camera nothing is added or removed. The flag stored by SetPostEffectState
            // is what EnterLevel later uses for glow.
            if(m_CamMain == null)
            {
                return;
            }
    
            switch(peType)
            {
                case EPostEffectType.Glow:
                    {
                        PostEffectGlow glow = m_CamMain.GetComponent<PostEffectGlow>();

                        // Adding is skipped when the component already exists, so repeated enables
                        // never stack duplicates. A new component runs its Init from the base
                        // Start.
                        if(isEnable)
                        {
                            if (glow == null)
                            {
                                m_CamMain.gameObject.AddComponent<PostEffectGlow>();
                            }
                        }
                        else
                        {
                            if (glow != null)
                            {
                                // DestroyImmediate removes the component at once instead of at the
                                // end of the frame, so a re-enable in the same frame adds a fresh
                                // one.
                                Object.DestroyImmediate(glow);
                            }
                        }
                        
                    }
                    break;
                case EPostEffectType.ColorCorrection:
                    {
                        PostEffectAmplifyColor amplify = m_CamMain.GetComponent<PostEffectAmplifyColor>();

                        if (isEnable)
                        {
                            if (amplify == null)
                            {
                                m_CamMain.gameObject.AddComponent<PostEffectAmplifyColor>();
                            }
                                
                        }

                        else
                        {
                            if (amplify != null)
                            {
                                Object.DestroyImmediate(amplify);
                            }
                        }
                    }
                    break;
                case EPostEffectType.MotionBlur:
                    {
                        PostEffectMotionBlur motionBlur = m_CamMain.GetComponent<PostEffectMotionBlur>();

                        if (isEnable)
                        {
                            if (motionBlur == null)
                            {
                                m_CamMain.gameObject.AddComponent<PostEffectMotionBlur>();
                            }
                        }

                        else
                        {
                            if (motionBlur != null)
                            {
                                Object.DestroyImmediate(motionBlur);
                            }
                        }
                            
                    }
                    break;
                case EPostEffectType.ScreenBlend:
                    {
                        PostEffectScreenBlend screenBlend = m_CamMain.GetComponent<PostEffectScreenBlend>();

                        if (isEnable)
                        {
                            if (screenBlend == null)
                            {
                                // A newly added screen blend disables itself in Init and draws
                                // only after TrigerScreenBlend starts a fade.
                                m_CamMain.gameObject.AddComponent<PostEffectScreenBlend>();
                            }
                        }

                        else
                        {
                            if (screenBlend != null)
                            {
                                Object.DestroyImmediate(screenBlend);
                            }
                        }
                    }
                    break;
                default:
                    Debug.LogWarning("@ try to update post effect that is not exist!");
                    break;

            }
        }

        public void SetPostEffectState(EPostEffectType eType, bool bEnable)
        {
            switch (eType)
            {
                case EPostEffectType.Glow:
                    m_EnableGlow = bEnable;
                    break;
                case EPostEffectType.ColorCorrection:
                    m_EnableColorCorrection = bEnable;
                    break;
                case EPostEffectType.MotionBlur:
                    m_EnableMotionBlur = bEnable;
                    break;
                case EPostEffectType.ScreenBlend:
                    m_EnableScreenBlend = bEnable;
                    break;
                default:
                    Debug.LogWarning("@ try to set post effect that is not exist!");
                    break;

            }

            // The component is updated right away, so while a camera is set, its components follow
            // the stored flags.
            UpdatePostEffectComponent(eType, bEnable);
        }

        private void UpdateMainCameraComponent()
        {
            if (m_CamMain != null)
            {
                UpdatePostEffectComponent(EPostEffectType.Glow, m_EnableGlow);
            }
        }

        public void TrigerScreenBlend(bool isUp = true,float step = 0.05f)
        {
            if (m_CamMain != null)
            {
                // Does nothing unless the screen blend component is already on the camera, for
                // example after SetPostEffectState(ScreenBlend, true).
                PostEffectScreenBlend screenBlend = m_CamMain.GetComponent<PostEffectScreenBlend>();

                if (screenBlend != null)
                {
                    // step must lie in 0.01..1; the default 0.05 ramps the blend in about 20
                    // steps.
                    screenBlend.SetBlendDetail(isUp, step);
                }
            }
        }

        /// <summary>
        /// Set by EnterLevel and cleared by Init, Final and LeaveLevel; every component change goes
        /// through it.
        /// </summary>
        private Camera m_CamMain;

        /// <summary>
        /// Desired state per effect, kept even while no camera is set.
        /// </summary>
        private bool m_EnableGlow;

        private bool m_EnableColorCorrection;

        private bool m_EnableMotionBlur;

        private bool m_EnableScreenBlend;
    }
}
