using UnityEngine;

namespace Engine.CALTENO
{
	/// <summary>
	/// Wraps the NGUI UITweener components on one object and replays them. For floating text, it
	/// also moves the TweenPosition path to a world target. Awake saves the from and to values of
	/// the first TweenPosition found as offsets. PlayFlyText places the object at the target, then
	/// adds those offsets to its new local position, so the path keeps its shape relative to the
	/// new start. OnDestroy releases the Lua reference held in m_pfnFinish.
	/// </summary>
	class AdvancedTween : AdvancedWidget
    {
        private UITweener[]         m_Tweens;
        private Vector3             m_DefaultFromPos;
        private Vector3             m_DefaultToPos;
        public int                  m_pfnFinish = -1;

        public void OnDestroy()
        {
            LuaContex lc = LibCore.GetLuaContex();
            if (lc == null)
                return;

            UniLua.ILuaState lua = lc.Lua;
            if (lua == null)
                return;

            // Only a positive reference is released; the default of -1 skips the release.
            if (m_pfnFinish > 0)
                lua.L_Unref(-10000, m_pfnFinish);
        }

		public override void Awake(UnityEngine.Transform gameObj, string relativePath)
		{
			base.Awake(gameObj,relativePath);

			m_Tweens = gameObj.GetComponents<UITweener>();
            // Only the first TweenPosition's from and to are kept as offsets; later ones are
            // ignored.
            for (int i = 0; i < m_Tweens.Length; ++i)
            {
                TweenPosition position = m_Tweens[i] as TweenPosition;
                if (position != null)
                {
                    m_DefaultFromPos = position.from;
                    m_DefaultToPos = position.to;
                    break;
                }
            }
		}

        // 重置到初始值
        public void ResetToBeginning()
        {
            for (int i = 0; i < m_Tweens.Length; ++i)
            {
                UITweener tween = m_Tweens[i];
                tween.ResetToBeginning();
                tween.PlayForward();
            }
	    }

        /// 飘字基类位置
        public void PlayFlyText(UnityEngine.Transform target, Vector3 offset, EventDelegate.Callback callback = null)
        {
            for (int i = 0; i < m_Tweens.Length; ++i)
            {
                UITweener tween = m_Tweens[i];
                if (tween == null)
                    continue;

                TweenPosition position = tween as TweenPosition;
                if (position != null)
                {
                    // Setting the world position first yields the matching local position, which
                    // both endpoints are built from.
                    position.transform.position = GetBasePos(target, offset);
                    Vector3 pos = position.transform.localPosition;
                    position.from = pos + m_DefaultFromPos;
                    position.to = pos + m_DefaultToPos;
                }
                tween.ResetToBeginning();
                tween.PlayForward();
                // The callback is attached to every tween, so with several tweens it can fire more
                // than once.
                tween.SetOnFinished(callback);
            }
        }

        private Vector3 GetBasePos(UnityEngine.Transform target, Vector3 offset)
        {
            // The offset is rotated by the target's local rotation before it is added. The sum is
            // converted by UITool.ConvertPosition, and z is zeroed.
            Vector3 pos = target.position + target.localRotation * offset;
            pos = UITool.ConvertPosition(pos);
            pos.z = 0f;

            return pos;
        }
    }
}
