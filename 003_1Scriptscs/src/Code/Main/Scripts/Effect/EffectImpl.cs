/*
 * Holds one effect instance's particle systems, custom effects and renderers, taken from an
 * EffectRoot on the effect object, and switches them on and off together. Initialize must run
 * first to fill the arrays. Play then starts only the items whose quality entry passes
 * GameQualitySetting, while Stop halts every item. Unitialize finalizes the custom effects and
 * releases the arrays, so Initialize can run again.
 */
using UnityEngine;

namespace Engine.Effect
{
	public class EffectImpl : MonoBehaviour
	{
		private Transform m_Trans;
		public Transform Trans
		{
			get
			{
				return m_Trans;
			}
		}

		public GameObject GameObj
		{
			get
			{
				if(Trans!=null)
				{
					return Trans.gameObject;
				}
				return null;
			}
		}

		public ParticleSystem[] m_ParticleSystem;
		public int[] m_ParticleEnableTb;//if enable[i]=1   m_ParticleSystem[i]  only used in high QualityLevel
		public BaseEffect[] m_CustomEffect;
		public int[] m_CustomEffectEnableTb;//if enable[i]=1   m_CustomEffect[i]  only used in high QualityLevel
		public Renderer[] m_Renderers; // include all MeshRenderer & SkinedMeshRenderer, including effects with collider
		public int[] m_RenderersEnableTb;
		// 已经热更
		public bool m_Loaded = false;
		private bool m_Active = true;
		
		private EffectRoot m_EffectRoot;

		private bool m_Inited = false;
		private bool m_ImportError = false;

		void Awake()
		{
			// Cached here so Trans and GameObj work even before Initialize runs.
			m_Trans = this.transform;
		}

		
		/// <summary>
		/// Reuses an EffectRoot already on eftObj and runs CollectEftItem only when one has to be
		/// added. Later calls return early until Unitialize resets m_Inited.
		/// </summary>
		public void Initialize(GameObject eftObj)
		{
			if(this.transform == null || eftObj == null)
			{
				Debug.Log(string.Format("Initialize failure!"));
				return;
			}
			
			if(m_Inited)
				return;
			
			m_EffectRoot = eftObj.GetComponent<EffectRoot>();
			if(m_EffectRoot == null)
			{
				m_EffectRoot = eftObj.AddComponent<EffectRoot>();
				m_EffectRoot.CollectEftItem();
			}
			
			m_ParticleSystem = m_EffectRoot.m_ParticleSystem;
			m_CustomEffect = m_EffectRoot.m_CustomEffect;
			m_Renderers = m_EffectRoot.m_Renderers;
			m_ParticleEnableTb = m_EffectRoot.m_ParticleEnableTb;
			m_CustomEffectEnableTb = m_EffectRoot.m_CustomEffectEnableTb;
			m_RenderersEnableTb = m_EffectRoot.m_RenderersEnableTb;
			// Each enable table must match its item array index for index. On a length mismatch,
			// m_ImportError makes every Enable check return true, so all items play at any
			// quality.
			if(m_ParticleEnableTb != null && m_ParticleEnableTb.Length != m_ParticleSystem.Length)
			{
				Debug.LogWarning("特效资源损坏，请重新导入,Name:"+this.name);
				m_ImportError = true;
			}
			if(m_CustomEffectEnableTb != null && m_CustomEffectEnableTb.Length != m_CustomEffect.Length)
			{
				Debug.LogWarning("特效资源损坏，请重新导入,Name:"+this.name);
				m_ImportError = true;
			}
			if(m_RenderersEnableTb != null && m_RenderersEnableTb.Length != m_Renderers.Length)
			{
				Debug.LogWarning("特效资源损坏，请重新导入,Name:"+this.name);
				m_ImportError = true;
			}
			
			
			// DoInit runs once per initialization and is paired with DoFinal in Unitialize.
			if( m_CustomEffect != null)
			{
				for (int j = 0; j < m_CustomEffect.Length; j++)
				{
					BaseEffect bEft = m_CustomEffect[j];
					if ( bEft != null)
					{
						bEft.DoInit ();
					}
				}
			}
			m_Inited = true;
		}

        /// <summary>
        /// 取特效激活状态
        /// </summary>
        /// <returns></returns>
        public bool IsEffectActive()
        {
            return m_Active;
        }

        /// <summary>
        /// 设置特效激活状态
        /// </summary>
        /// <param name="b"></param>
        public void SetEffectActive(bool b)
        {
            m_Active = b;

            // Play reapplies the quality gating, while Stop ignores it.
            if (b)
            {
                Play();
            }
            else
            {
                Stop();
            }
		}


		/// <summary>
		/// Gate for one index: it returns true when the tables mismatched or are absent. Otherwise
		/// it passes the table entry to GameQualitySetting.IsQualityEnough. The early return on
		/// m_ImportError keeps the index within the table's length.
		/// </summary>
		bool EnableParticle(int index)
		{
			if(m_ImportError)
				return true;
			if(m_ParticleEnableTb == null)
			{
				return true;
			}
			return GameQualitySetting.IsQualityEnough( m_ParticleEnableTb[index] );
		}
		
		bool EnableCutomEffect(int index)
		{
			if(m_ImportError)
				return true;
			if(m_CustomEffectEnableTb == null)
			{
				return true;
			}
			return GameQualitySetting.IsQualityEnough( m_CustomEffectEnableTb[index] );
		}
		
		bool EnableRenderer(int index)
		{
			if(m_ImportError)
				return true;
			if(m_RenderersEnableTb == null)
			{
				return true;
			}
			return GameQualitySetting.IsQualityEnough(m_RenderersEnableTb[index] );
		}


        /// <summary>
        /// 播放特效
        /// </summary>
        public void Play()
        {
            // Items that fail the quality gate are left untouched, so a renderer disabled by an
            // earlier Stop stays disabled.
            if (m_ParticleSystem != null)
            {
                for (int i = 0; i < m_ParticleSystem.Length; i++)
                {
					var curPs = m_ParticleSystem[i];
                    if (curPs != null && EnableParticle(i))
                    {
						curPs.Play();
                    }
                }
            }

            if (m_CustomEffect != null)
            {
                for (int j = 0; j < m_CustomEffect.Length; j++)
                {
                    BaseEffect bEft = m_CustomEffect[j];
                    if (bEft != null && EnableCutomEffect(j))
                        bEft.Play();
                }
            }

            if (m_Renderers != null)
            {
                for (int k = 0; k < m_Renderers.Length; k++)
                {
                    Renderer rend = m_Renderers[k];
                    if (rend != null && EnableRenderer(k))
                        rend.enabled = true;
                }
            }
        }

        /// <summary>
        /// 暂停特效
        /// </summary>
        public void Stop()
        {
            if (m_ParticleSystem != null)
            {
                for (int i = 0; i < m_ParticleSystem.Length; i++)
                {
					var curPs = m_ParticleSystem[i];
					if(curPs!=null)
					{
						curPs.Stop();
						// Clear(true) removes particles already emitted, including those of child
						// systems, so a later Play starts fresh.
						curPs.Clear(true);
                    }
                }
            }

            if (m_CustomEffect != null)
            {
                for (int j = 0; j < m_CustomEffect.Length; j++)
                {
                    BaseEffect bEft = m_CustomEffect[j];
                    if (bEft != null)
                        bEft.Stop();
                }
            }

            if (m_Renderers != null)
            {
                for (int k = 0; k < m_Renderers.Length; k++)
                {
                    if (m_Renderers[k] != null)
                        m_Renderers[k].enabled = false;
                }
            }
        }

        /// <summary>
        /// 暂停特效
        /// </summary>
        public void Pause()
        {
        }


        /// <summary>
        /// Does nothing unless the effect was initialized. The enable tables are left set, and the
        /// next Initialize overwrites them.
        /// </summary>
        public void Unitialize()
        {
            if (!m_Inited)
                return;

            m_ParticleSystem = null;
            if (m_CustomEffect != null)
            {
                for (int j = 0; j < m_CustomEffect.Length; j++)
                {
                    BaseEffect bEft = m_CustomEffect[j];
                    if (bEft != null)
					{
						bEft.DoFinal ();
					}
				}
				m_CustomEffect = null;
			}

			m_Renderers = null;
			m_EffectRoot = null;
			
			m_Inited = false;
		}

		
	}
}
