/*
 * Tracks one batch of equipment loads for a GameAvatar. The constructor maps one resource handle
 * per equip ID, and each arrival, cancellation or reuse removes that handle. Loaded pieces come
 * either from CallBack when a resource finishes loading or from GetFromUnsings when an existing
 * Equip is reused, and they collect in m_Equips. When no handles remain, AllLoaded hands every
 * collected equip to the avatar in arrival order, empties the batch and unregisters it from
 * AvatarSpawnManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine.Utility;
using Engine.Resource;
using Game.Common;
using Object=UnityEngine.Object;

namespace Game.Avatar
{
	public class LoadingEquips
	{
		private GameAvatar m_Avatar = null;
		/// <summary>
		/// Holds pending loads only. CancelLoad and GetFromUnsings rebuild a handle from the
		/// equip's path to remove an entry, so removal depends on handles built from equal
		/// arguments matching as keys.
		/// </summary>
		private Dictionary<ResHandle, int> m_HandleAndIDs = null;
		private PList<Equip> m_Equips = null;
		public bool IsLoading
		{
			get;
			set;
		}
		public GameAvatar LoadingAvatar
		{
			get { return m_Avatar; }
		}
		public PList<Equip> Equips
		{
			get { return m_Equips; }
		}
		public LoadingEquips(GameAvatar avatar, int[] ids)
		{
			IsLoading = false;
			try
			{
				m_Avatar = avatar;
				m_HandleAndIDs = new Dictionary<ResHandle, int>(ids.Length);
				for(int i=0; i<ids.Length; i++)
				{
					string equipFile = EquipData.GetDataRes(ids[i]);
					if(string.IsNullOrEmpty(equipFile))
					{
						// IDs with no resource path are skipped, so they never count as pending.
						GameLog.LogWarning( string.Format( "LoadingEquips {0} faild, equipRes is empty", ids[i] ) );
						continue;
					}
						
					// A repeated ID with the same path makes Add throw. The catch then logs the
					// error, and m_Equips is never created.
					m_HandleAndIDs.Add(ResHandle.CreateResHandle(equipFile, EResType.EResType_Resources, 0), ids[i]);
				}
				
				m_Equips = new PList<Equip>(ids.Length);
			}
			catch (Exception ex)
			{
				GameLog.LogError(string.Format("LoadingEquips:LoadingEquips hit Exception {0}", ex.ToString()));
			}
		}
		
		/// <summary>
		/// Counts loads still pending, not equips already loaded.
		/// </summary>
		public int EquipCount()
		{
			if(m_HandleAndIDs == null)
			{
				return 0;
			}
			return m_HandleAndIDs.Count;
		}

		public int[] GetEquipIDs()
		{
			if(m_HandleAndIDs != null)
			{
				return new List<int>(m_HandleAndIDs.Values).ToArray();
			}
			return null;
		}
		
		public void CancelLoad(int id)
		{
			try
			{
				// A pending ID just drops its handle. An ID that has already loaded is returned to
				// AvatarSpawnManager and removed from the collected list.
				if(m_HandleAndIDs.ContainsValue(id))
				{
					string equipFile = EquipData.GetDataRes(id);
					m_HandleAndIDs.Remove(ResHandle.CreateResHandle(equipFile, EResType.EResType_Resources, 0));
				}
				else
				{
					bool find = false;
					for(int i=0; i<m_Equips.Size; i++)
					{
						if(m_Equips[i].ID == id)
						{
							AvatarSpawnManager.Instance.RecoverEquip( m_Equips[i] );
							m_Equips.RemoveAt(i);
							find = true;
							break;
						}
					}
					if(Debug.isDebugBuild)
					{
						if(!find)
						{
							Debug.LogError( string.Format( "LoadingEquips::CancelLoad({0}) faild", id ));
						}
					}
				}

				// Cancelling the last pending load completes the batch, so the equips already
				// loaded are still delivered.
				if(m_HandleAndIDs.Count == 0)
				{
					AllLoaded();
				}
			}
			catch (Exception ex)
			{
				GameLog.LogError(string.Format("LoadingEquips:CancelLoad hit Exception {0}", ex.ToString()));
			}
		}
		
		private void AllLoaded()
		{
			try
			{
				// Every collected equip is delivered first; the batch is then cleared, released
				// and unregistered.
				for(int i=0; i<m_Equips.Size; i++)
				{
					m_Avatar.EquipLoaded(m_Equips[i]);
				}
				
				m_HandleAndIDs.Clear();
				m_Equips.Release();
				AvatarSpawnManager.Instance.RemoveEquipLoadings(this);
			}
			catch (Exception ex)
			{
				GameLog.LogError(string.Format("LoadingEquips:AllLoaded hit Exception {0}", ex.ToString()));
			}
		}
		
		public void GetFromUnsings(Equip equip)
		{
			try
			{
				if ( equip == null )
					return;

				if ( !m_HandleAndIDs.ContainsValue(equip.ID) )
					return;

				// The reused equip is detached from its current parent before it joins the batch.
				equip.EquipTrans.parent = null;
				
				string equipFile = EquipData.GetDataRes(equip.ID);
				m_HandleAndIDs.Remove(ResHandle.CreateResHandle(equipFile, EResType.EResType_Resources, 0));
				m_Equips.Add(equip);
				if(m_HandleAndIDs.Count == 0)
				{
					AllLoaded();
				}
			}
			catch (Exception ex)
			{
				GameLog.LogError(string.Format("LoadingEquips:GetFromUnsings hit Exception {0}", ex.ToString()));
			}
		}
		
		public void CallBack(ResHandle handle, Object obj)
		{
			try
			{
				int equipID;
				// A result whose handle is no longer pending, for example because it was
				// cancelled, is destroyed instead of being kept.
				if(!m_HandleAndIDs.TryGetValue(handle, out equipID))
				{
					ObjSpawnManager.Instance.DestoryObject(obj, false);
					return;
				}

				Equip equip = AvatarSpawnManager.Instance.MakeEquip(obj, equipID);
				// When MakeEquip fails, the avatar drops that ID and the handle still counts as
				// finished, so the batch can complete.
				if(equip == null)
				{
					m_Avatar.RemoveEquip(equipID);
					m_HandleAndIDs.Remove(handle);
					if(m_HandleAndIDs.Count == 0)
					{
						AllLoaded();
					}
					return;
				}

				AvatarSpawnManager.Instance.AddUsing(equip);
				
				m_Equips.Add(equip);

				m_HandleAndIDs.Remove(handle);
				if(m_HandleAndIDs.Count == 0)
				{
					AllLoaded();
				}
			}
			catch (Exception ex)
			{
				GameLog.LogError(string.Format("LoadingEquips:CallBack hit Exception {0}", ex.ToString()));
			}
		}
	}
}
