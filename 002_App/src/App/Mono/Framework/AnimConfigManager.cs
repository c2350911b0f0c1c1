/*
 * Caches parsed AnimConfig objects keyed by the hash of their config name, so each named
 * configuration is read and parsed once and then shared. LoadAnimConfig reads the text through
 * ResourceManager on a cache miss, while LoadFromString parses text supplied by the caller and
 * re-parses into an entry that already exists. The other lookups only read the cache and never
 * load; they return null, false or an empty string when the name is empty or not yet loaded. Clear
 * empties the cache.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine.Utility;
using Engine.Resource;

using Object = UnityEngine.Object;

namespace Game.Avatar
{
	public class AnimConfigManager : Singleton<AnimConfigManager>
	{
		/// <summary>
		/// The key is name.GetHashCode(), not the name itself, so every lookup and insert hashes
		/// the name the same way.
		/// </summary>
		Dictionary<int, AnimConfig> m_AllConfigs = new Dictionary<int, AnimConfig>();
		public override void Clear ()
		{
			m_AllConfigs.Clear();
		}
		AnimConfig GetAnimConfig(string name)
		{
			if(string.IsNullOrEmpty(name))
			{
				return null;
			}
			AnimConfig ac = null;
			m_AllConfigs.TryGetValue(name.GetHashCode(), out ac);
			return ac;
		}
		public AnimConfig LoadAnimConfig(string name)
		{
			if(string.IsNullOrEmpty(name))
			{
				return null;
			}
			AnimConfig ac = GetAnimConfig(name);
			if(ac == null)
			{
				string str = ResourceManager.Instance.ReadConfig( name );
				ac = new AnimConfig();
				ac.LoadFromString(str);
				// Reached only after a cache miss, so Add does not meet an existing key here.
				m_AllConfigs.Add(name.GetHashCode(), ac);
			}
			return ac;
		}
		public AnimConfig LoadFromString(string name, string str)
		{
			if(string.IsNullOrEmpty(str) || string.IsNullOrEmpty(name))
			{
				return null;
			}
			AnimConfig ac = GetAnimConfig(name);
			if(ac == null)
			{
				ac = new AnimConfig();
				m_AllConfigs.Add(name.GetHashCode(), ac);
			}
			// Runs for new and existing entries alike, so a second call reloads the same object
			// that earlier callers already hold.
			ac.LoadFromString(str);
			return ac;
		}
		public bool SetAnimState(string name, int group, int id, string animName)
		{
			if(string.IsNullOrEmpty(name) || string.IsNullOrEmpty(animName))
			{
				return false;
			}
			AnimConfig ac = GetAnimConfig(name);
			if(ac == null)
			{
				return false;
			}
			ac.SetAnim(group, id, animName);
			return true;
		}
		public bool HasGroup(string name, int groupID)
		{
			if(string.IsNullOrEmpty(name))
			{
				return false;
			}
			AnimConfig ac = GetAnimConfig(name);
			if(ac == null)
			{
				return false;
			}
			return ac.HasGroup(groupID);
		}

		public string GetAnimName(string name, int group, int id)
		{
			if(string.IsNullOrEmpty(name))
			{
				return string.Empty;
			}
			AnimConfig ac = GetAnimConfig(name);
			if(ac == null || ac.AnimList == null)
			{
				return string.Empty;
			}
			string clipName = string.Empty;
			// The first entry matching both group and ID wins; the result stays empty when nothing
			// matches.
			for(int i=0; i<ac.AnimList.Count; i++)
			{
				if(ac.AnimList[i].m_GroupID == group && ac.AnimList[i].m_State.m_AnimID == id)
				{
					clipName = ac.AnimList[i].m_State.m_ClipName;
					break;
				}
			}
			return clipName;
		}
		public List<AnimConfig.EquipAnim> GetAnimList(string name)
		{
			AnimConfig ac = GetAnimConfig(name);
			if(ac == null)
			{
				return null;
			}
			return ac.AnimList;
		}
	}
}
