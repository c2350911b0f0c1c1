/*
 * Base for camera image effects. Start checks platform support and calls Init only if it passes,
 * and OnDestroy calls Final. Update counts down an optional lifetime before calling Tick each
 * frame. Subclasses override these hooks and add their own OnRenderImage.
 */
using System;

using UnityEngine;

namespace Engine.PostEffect
{
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class PostEffectBase : MonoBehaviour
    {
        void Start()
        {
            if (!SystemInfo.supportsImageEffects || !SystemInfo.supportsRenderTextures)
            {
                Debug.LogWarning("@ post image effect is not supported on this platform!!!");
                enabled = false;
                return;
            }

            Init();
        }

        void OnDestroy()
        {
            Final();
        }

        void Update()
        {
            float fDelta = Time.deltaTime;
            // A positive Duration is a lifetime in seconds, and the component disables itself when
            // it runs out. The default of -1, or any value up to zero, means no limit.
            if (m_Duration > 0f)
            {
                m_Duration -= fDelta;

                if (m_Duration <= 0f)
                {
                    enabled = false;
                }
            }

            // Tick still runs in the frame where the lifetime ends.
            Tick(fDelta);
        }

        protected virtual void Init()
        {

        }

        protected virtual void Final()
        {

        }

        protected virtual void Tick(float deltaTime)
        {

        }

        private EPostEffectType m_Type;

        private float m_Duration = -1f;

        public EPostEffectType Type
        {
            get
            {
                return m_Type;
            }
        }

        public float Duration
        {
            get
            {
                return m_Duration;
            }
            set
            {
                m_Duration = value;
            }
        }
    }
}
