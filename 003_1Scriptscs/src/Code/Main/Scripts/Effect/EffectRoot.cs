/*
 * Scans the effect object and all its children, active or inactive, for particle systems, custom
 * effects and renderers. Each list is stored with a matching enable table that EffectImpl reads by
 * index. CollectEftItem returns true only when every checkArraySame call on the new arrays and
 * tables returned true.
 */
using Engine.Effect;
using UnityEngine;

namespace Engine.Effect
{
	public partial class EffectRoot : MonoBehaviour
	{
		public ParticleSystem[] m_ParticleSystem; //such as ParticleSystem
		public int[] m_ParticleEnableTb;//if enable[i]=1   m_ParticleSystem[i]  only used in high QualityLevel
		
		public BaseEffect[] m_CustomEffect;//custom effect
		public int[] m_CustomEffectEnableTb;//if enable[i]=1   m_CustomEffect[i]  only used in high QualityLevel
		
		public Renderer[] m_Renderers; // include all MeshRenderer & SkinedMeshRenderer, including effects with collider
		public int[] m_RenderersEnableTb;//if enable[i]=1   rend.enabled = true  only used in high QualityLevel
		
		public bool CollectEftItem()
		{
			bool changed = true;

			ParticleSystem[] ps = this.gameObject.GetComponentsInChildren<ParticleSystem>(true);
			changed &= this.checkArraySame<ParticleSystem>(ps, m_ParticleSystem);
			m_ParticleSystem = ps;
			int[] particleEnableTb = InitEnableInfo<ParticleSystem>(ps);
			changed &= this.checkArraySame<int>(particleEnableTb, m_ParticleEnableTb);
			m_ParticleEnableTb = particleEnableTb;
			
			BaseEffect[] baseEffects = gameObject.GetComponentsInChildren<BaseEffect>(true);
			changed &= this.checkArraySame<BaseEffect>(baseEffects, m_CustomEffect);
			m_CustomEffect = baseEffects;
			int[] customEffectEnableTb = InitEnableInfo<BaseEffect>(baseEffects);
			changed &= this.checkArraySame<int>(customEffectEnableTb, m_CustomEffectEnableTb);
			m_CustomEffectEnableTb = customEffectEnableTb;
			
			Renderer[] smrenderers = this.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
			Renderer[] renderers = this.gameObject.GetComponentsInChildren<MeshRenderer>(true);
			
			// Skinned renderers come first, then mesh renderers. Example: 2 skinned and 3 mesh
			// give 5 entries with the mesh renderers at indices 2 to 4, and the enable table
			// follows the same order.
			Renderer[] renderer = new Renderer[smrenderers.Length + renderers.Length];
			smrenderers.CopyTo(renderer, 0);
			renderers.CopyTo(renderer, smrenderers.Length);
					
			changed &= this.checkArraySame<Renderer>(m_Renderers, renderer);
			m_Renderers = renderer;		
			int[] rendererEnableTb = InitEnableInfo<Renderer>(renderer);
			changed &= this.checkArraySame<int>(rendererEnableTb, m_RenderersEnableTb);
			m_RenderersEnableTb = rendererEnableTb;
			
			return changed;
		}
	}
}
