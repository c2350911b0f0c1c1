/*
 * Wraps one effect instance played through EffectManager for an avatar, and remembers the equip
 * ID, effect name, lifetimes and parent transform it was attached to. Play must run first: it
 * stores the spawned GameObject's instance ID, which Stop, SetVisible, SetLayer and SetEffectScale
 * then pass to EffectManager to reach the same instance.
 */
using System;
using UnityEngine;
using Game.Common;
using Engine.Effect;
using Engine.Utility;

namespace Game.Avatar
{
	public class AvatarEffect
	{
		private int m_EffectID;
		/// <summary>
		/// These defaults stay in place until Play assigns real values.
		/// </summary>
		private int m_EquipID = GameConst.ms_InvalidEquipID;
		private string m_Name = string.Empty;
		private float m_Life = -1.0f;
		private float m_MaxLife = -1.0f;
		
		private Transform m_Parent;
		public int EffectID
		{
			get { return m_EffectID; }
		}
		public int EquipID
		{
			get { return m_EquipID; }
		}
		public string Name
		{
			get { return m_Name; }
		}
		public float Life
		{
			get { return m_Life;}
			set { m_Life = value; }
		}
		public float MaxLife
		{
			get { return m_MaxLife; }
		}
		public Transform Parent
		{
			get { return m_Parent; }
		}

		public void SetLayer(int layer)
		{
			GameObject go = EffectManager.Instance.GetEffect(m_EffectID);
			// The layer is applied recursively, and only when it differs from the current one.
			if(go != null && go.layer != layer)
			{
				Util.SetLayer(go, layer, true);
			}
		}
		public bool Play(int equipID, string name, Transform attachTo, float life, Func<GameObject, bool> callback)
		{
			bool ret = false;
			try
			{
				m_EquipID = equipID;
				m_Name = name;
				m_Life = life;
				// MaxLife keeps the life passed to Play, so later writes to Life leave it
				// unchanged.
				m_MaxLife = Life;
				m_Parent = attachTo;
				GameObject effect = EffectManager.Instance.PlayEffect(name);
				// The fields above are already set, so a failed spawn still leaves the name and
				// equip ID recorded while Play returns false.
				if(effect == null)
				{
					GameLog.LogWarning( string.Format( "AvatarEffect::AddEffecet({0}) faild", name ) );
					ret = false;
				}
				else
				{
					Transform effTrans = effect.transform;
					// The instance ID is the handle that the other methods use to find this
					// effect.
					m_EffectID = effect.GetInstanceID();
					EffectManager.Instance.Attach(effTrans, m_Parent, MaxLife, null);
					ret = true;
				}
			}
			catch (Exception ex)
			{
				GameLog.LogError(string.Format("AvatarEffect:Play hit Exception {0} {1} {2} ", ex.ToString(), equipID.ToString(), name));
			}
			return ret;
		}
		public void Stop()
		{
			EffectManager.Instance.StopEffect(m_EffectID);
		}
		public void SetVisible(bool b)
		{
			EffectManager.Instance.SetVisible(m_EffectID, b);
		}
		public void SetEffectScale(Vector3 scale)
		{
			GameObject go = EffectManager.Instance.GetEffect(m_EffectID);
			if(go != null)
			{
				go.transform.localScale = scale;
			}
		}
	}
}
