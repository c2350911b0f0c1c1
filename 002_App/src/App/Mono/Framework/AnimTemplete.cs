/*
 * A ScriptableObject asset that pairs an animator controller with a list of animation IDs and
 * names, plus lookups over that list. The ID lookup returns the first match or null, and the name
 * lookup returns every match in list order, or an empty array when there is none.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine.Utility;

namespace Game.Avatar
{
	public class AnimTemplete : ScriptableObject
	{
		[Serializable]
		public class AnimState
		{
			/// <summary>
			/// The default state carries ID -1 and an empty name.
			/// </summary>
			public AnimState()
			{
				m_AnimID = -1;
				m_AnimName = string.Empty;
			}
			
			public AnimState( int id, string name )
			{
				m_AnimID = id;
				m_AnimName = name;
			}
			public int	m_AnimID;
			public string m_AnimName;
		}
		public RuntimeAnimatorController	m_AnimController;
		public AnimState[]					m_AnimStates;
		public AnimState GetAnimStateByAnimID(int animID)
		{
			AnimState ret = null;
			if(m_AnimStates != null)
			{
				for(int i=0; i<m_AnimStates.Length; i++)
				{
					// Each array element is dereferenced, so a null entry throws here.
					if(m_AnimStates[i].m_AnimID == animID)
					{
						ret = m_AnimStates[i];
						break;
					}
				}
			}
			return ret;
		}
		public AnimState[] GetAnimStateByAnimName(string name)
		{
			List<AnimState> ret = new List<AnimState>();
			if(m_AnimStates != null)
			{
				for(int i=0; i<m_AnimStates.Length; i++)
				{
					if(m_AnimStates[i].m_AnimName == name)
					{
						ret.Add(m_AnimStates[i]);
					}
				}
			}
			return ret.ToArray();
		}
	}
}
