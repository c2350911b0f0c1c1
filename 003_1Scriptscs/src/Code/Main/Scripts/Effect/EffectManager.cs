/*
 * Tracks the effects it spawns and the affectors that move them, and destroys both when they
 * finish. PlayEffect asks EffectSpawmManager for an instance, parents it under this object and
 * keeps it in m_EffectImplList. Callers then refer to the effect by its GameObject's instance ID.
 * Fix, Attach, Move, Accelerate and Follow wrap a Transform in an affector whose callback stops
 * that effect and runs onDestroy. Update ticks every affector each frame and finalizes the
 * finished ones. StopEffect removes both the affector and the effect that share one instance ID,
 * and most entry points log exceptions instead of throwing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameProto;
using Engine;
using Engine.Effect;
using Engine.Event;
using Engine.Resource;

namespace Engine.Effect
{
	/// <summary>
	/// 特效系统
	/// </summary>
    public class EffectManager : SingletonMonoBehaviour<EffectManager>
	{		
		#region Members
		/// <summary>
		/// Holds only effects created by PlayEffect; StopEffect removes them.
		/// </summary>
		private List<EffectImpl> m_EffectImplList = new List<EffectImpl>();// 存储播放中的特效

        /// <summary>
        /// Pending affector IDs are flushed first, then StopAllEffects destroys the tracked effects
        /// and their affectors. Anything still listed after that, such as an entry whose GameObj is
        /// null, is destroyed directly and the lists are emptied with a warning.
        /// </summary>
        public override void Clear()
		{
            for (int i = 0; i < m_WaitRemoveAffectors.Count; ++i)
            {
                RemoveAffectorInContainer(m_WaitRemoveAffectors[i]);
            }
            m_WaitRemoveAffectors.Clear();

            // 检查播放中的特效全部结束并释放。
            StopAllEffects();

            if (m_EffectImplList.Count > 0)
            {
                Debug.LogWarning("EffectManager::Final m_EffectImplList not empty " + m_EffectImplList.Count);
                for(int i = 0; i< m_EffectImplList.Count;i++)
                {
                    SingletonMonoBehaviour<EffectSpawmManager>.Instance.DestoryEffect( m_EffectImplList[i], false);
                }
                m_EffectImplList.Clear();
            }

            if (m_AffectorList.Count > 0)
            {
                Debug.LogWarning("EffectManager::Final m_AffectorList not empty " + m_AffectorList.Count);
                m_AffectorList.Clear();
            }
		}

        public void Preload(string name)
        {
            try
            {
				// Builds a ResHandle for the name as an Effect resource and hands it to
				// EffectSpawmManager. Errors are logged, not thrown.
				SingletonMonoBehaviour<EffectSpawmManager>.Instance.PreloadEffect(ResHandle.CreateResHandle(name, EResType.Effect, 0));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void Preload(string[] effects, int resType, Action<int, string> callback)
        {
            try
            {
                // resType and callback go unchanged to EffectSpawmManager.
                SingletonMonoBehaviour<EffectSpawmManager>.Instance.PreloadEffect(effects, resType, callback);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }


		// 播放特效
        public GameObject PlayEffect(string name)
        {
            EffectImpl eftImpl = null;
            try
            {
				eftImpl = SingletonMonoBehaviour<EffectSpawmManager>.Instance.CreateEffect(ResHandle.CreateResHandle(name, EResType.Effect, 0));
                // Parenting under the manager gathers every spawned effect under one object.
                eftImpl.Trans.parent = this.transform;
                m_EffectImplList.Add(eftImpl);
            }
            catch (Exception e)
            {
				Debug.LogException(e);
            }

            // Returns null when creation throws. The returned GameObject's instance ID is the
            // handle for StopEffect, GetEffect and SetVisible.
            if (eftImpl != null)
                return eftImpl.GameObj;
            else
                return null;
        }

		/// <summary>
		/// 停止当前播放特效
		/// </summary>
		public bool StopEffect(int instanceID)
		{
			bool ret = false;
			try
			{
                // Affector removal comes first and happens even when no effect with this ID is
                // tracked. So an affector on a Transform that PlayEffect did not create is still
                // dropped.
                RemoveAffectorInContainer(instanceID);

				EffectImpl impl = GetEffectImpl(instanceID);
				if(impl != null)
				{
                    SingletonMonoBehaviour<EffectSpawmManager>.Instance.DestoryEffect(impl, false);
                    m_EffectImplList.Remove(impl);
					// True only when a tracked effect was found and destroyed.
					ret = true;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}

			return ret;
        }

        public bool StopEffect(GameObject obj)
        {
            // obj must not be null, because GetInstanceID is called outside any try block.
            return StopEffect(obj.GetInstanceID());
        }

		public void StopAllEffects()
		{
			try
			{
				GameObject trans = null;
				// Walks backwards because StopEffect removes entries during the loop. Entries
				// whose GameObj is null are skipped and stay listed, and Clear handles them.
				for(int i = m_EffectImplList.Count - 1; i >= 0; i--)
				{
					trans = m_EffectImplList[i].GameObj;
					if(trans != null)
					{
						StopEffect(trans.GetInstanceID());
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
		}




        public GameObject GetEffect(int instanceID)
        {
            GameObject ret = null;
            try
            {
                // Linear scan by GameObject instance ID; the first match wins.
                for (int i = 0; i < m_EffectImplList.Count; i++)
                {
                    if (m_EffectImplList[i].GameObj != null && m_EffectImplList[i].GameObj.GetInstanceID() == instanceID)
                    {
                        ret = m_EffectImplList[i].GameObj;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return ret;
        }

        private EffectImpl GetEffectImpl(int instanceID)
        {
            GameObject obj = null;
            EffectImpl ret = null;
            try
            {
                for (int i = 0; i < m_EffectImplList.Count; i++)
                {
                    obj = m_EffectImplList[i].GameObj;
                    if (obj != null && obj.GetInstanceID() == instanceID)
                    {
                        ret = m_EffectImplList[i];
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return ret;
        }


		/// <summary>
		/// 设置指定特效的可视状态效
		/// </summary>
		/// <param name="instanceID">fire返回的instance.</param>
		/// <param name="b">false为隐藏.</param>
		public void SetVisible(int instanceID, bool b)
		{
            // 直接激活
            EffectImpl eftImpl = GetEffectImpl(instanceID);
            if (eftImpl != null)
            {
                eftImpl.SetEffectActive(b);
            }
            else
            {
                Debug.LogWarning("EffectManager::SetActive can not find effect with GUID " + instanceID);
            }
        }

        protected Transform GetEffectTrans(int instanceID)
        {
            EffectImpl impl = GetEffectImpl(instanceID);
            if (impl == null)
            {
                // Null when the ID is not tracked.
                return null;
            }
            return impl.Trans;
        }

        #endregion

        #region Affectors
        /// <summary>
        /// 携带器总数
        /// </summary>
        public int AffectorCount { get { return m_AffectorList.Count; } }

        /// <summary>
        /// Matched by the effect GameObject's instance ID, not by object reference.
        /// </summary>
        private List<BaseAffector>  m_AffectorList = new List<BaseAffector>();

        /// <summary>
        /// IDs of finished affectors, collected during Update and removed after its loop.
        /// </summary>
        private List<int> m_WaitRemoveAffectors = new List<int>();


        /// <summary>
        /// 定位特效携带器
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="duration"></param>
        /// <param name="position"></param>
        /// <param name="rotation"></param>
        public void Fix(Transform transform, float duration, Vector3 position, Quaternion rotation, Action onDestroy)
        {
            // A null Transform is logged and ignored: no affector is created and onDestroy is
            // never called.
            if (transform == null )
            {
                Debug.Log(string.Format("Transfrom is null!"));
                return;
            }

            // The callback receives the affector's own GameObject, so StopEffect drops this effect
            // and this affector. onDestroy runs whether or not PlayEffect was tracking that
            // effect.
            FixedAffector affector = new FixedAffector(transform, duration,
                (gameObj) =>
                {
                    StopEffect(gameObj);
                    if (onDestroy != null)
                        onDestroy();
                    return true;
                }
            );
            affector.Init(position, rotation);

            m_AffectorList.Add(affector);
        }

        /// <summary>
        /// 附着携带器
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="target"></param>
        /// <param name="duration"></param>
        public void Attach(Transform transform, Transform target, float duration, Action onDestroy)
        {
            if (transform == null )
            {
                Debug.Log(string.Format("Transform is null!"));
                return;
            }

            AttachAffector affector = new AttachAffector(transform, duration,
                (gameObj) =>
                {
                    StopEffect(gameObj);
                    if (onDestroy != null)
                        onDestroy();
                    return true;
                }
            );
            // A null target still registers the affector; the effect just stays unparented until
            // the duration ends.
            affector.Init(target);

            m_AffectorList.Add(affector);
        }

        /// <summary>
        /// 移动特效携带器
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="departure"></param>
        /// <param name="destination"></param>
        /// <param name="duration"></param>
        /// <param name="moveTime"></param>
        public void Move(Transform transform, Vector3 departure, Vector3 destination, float duration, float moveTime, Action onDestroy)
        {
            if (transform == null )
            {
                Debug.Log(string.Format("Transform is null!"));
                return;
            }

            MovementAffector affector = new MovementAffector(transform, duration, moveTime,
                (gameObj) =>
                {
                    StopEffect(gameObj);
                    if (onDestroy != null)
                        onDestroy();
                    return true;
                }
            );
            // A moveTime of 0 or less, or not shorter than the duration, makes the movement span
            // the whole duration.
            affector.Init(departure, destination);

            m_AffectorList.Add(affector);
        }

        /// <summary>
        /// 加速器
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="startPos"></param>
        /// <param name="startSpeed"></param>
        /// <param name="accelerateSpeed"></param>
        /// <param name="duration"></param>
        public void Accelerate(Transform trans, Vector3 startPos, Vector3 startSpeed, Vector3 accelerateSpeed, float duration, Action onDestroy)
        {
            if (trans == null )
            {
                Debug.Log(string.Format("Transform is null!"));
                return;
            }

            AccelerateAffector affector = new AccelerateAffector(trans, duration,
                (gameObj) =>
                {
                    StopEffect(gameObj);
                    if (onDestroy != null)
                        onDestroy();
                    return true;
                }
            );
            // accelerateSpeed acts as a constant acceleration, added as 0.5·a·t² on each frame.
            affector.Init(startPos, startSpeed, accelerateSpeed);

            m_AffectorList.Add(affector);
        }

        /// <summary>
        /// 追踪
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="target"></param>
        /// <param name="startPos"></param>
        /// <param name="duration"></param>
        public void Follow(Transform trans, Transform target, Vector3 startPos, float duration, Action onDestroy)
        {
            if (trans == null )
            {
                Debug.Log(string.Format("Transform is null!"));
                return;
            }

            FollowAffector affector = new FollowAffector(trans, duration,
                (gameObj) =>
                {
                    StopEffect(gameObj);
                    if (onDestroy != null)
                        onDestroy();
                    return true;
                }
            );
            // With a duration of 0 or less, or a null target, the affector finishes on its first
            // Update, so the effect is stopped and onDestroy runs in that frame.
            affector.Init(target, startPos);

            m_AffectorList.Add(affector);
        }

        /// <summary>
        /// 删除携带器
        /// </summary>
        /// <param name="uniqueId"></param>
        /// <returns></returns>
        protected bool RemoveAffectorInContainer(int uniqueId)
        {
            // Removes only the first affector with this ID, so if two affectors share one effect
            // the other stays. Returns false when none matches.
            for (int i = 0; i < m_AffectorList.Count; ++i)
            {
                if (m_AffectorList[i].UniqueID == uniqueId)
                {
                    m_AffectorList.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Update
        /// <summary>
        /// 主循环
        /// </summary>
        void Update()
        {
            // 刷新携带器
            for (int i = 0; i < m_AffectorList.Count; ++i)
            {
                BaseAffector aff = m_AffectorList[i];
                if (aff != null)
                {
                    // 持续器内部状态
                    aff.Update();

                    // 持续器完成状态
                    if (aff.Finished)
                    {
                        // For affectors made by this class, Final runs the callback, whose
                        // StopEffect already removes the affector from m_AffectorList.
                        aff.Final();
                        m_WaitRemoveAffectors.Add(aff.UniqueID);
                    }
                }
            }

            // 移除长时间持续和完成状态的持续器
            for (int i = 0; i < m_WaitRemoveAffectors.Count; ++i)
            {
                // An ID whose affector its callback has already removed just makes this call
                // return false.
                RemoveAffectorInContainer(m_WaitRemoveAffectors[i]);
            }

            m_WaitRemoveAffectors.Clear();
		}
		#endregion
	}
	

}
