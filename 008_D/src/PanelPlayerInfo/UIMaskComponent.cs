/*
 * Fades the mask sprite from a start alpha to the destination color over a fixed half second.
 * `Set` picks the start alpha from the action, paints the sprite with it and enables the per-frame
 * update. `Update` then steps alpha at a constant speed until the time runs out, and finally snaps
 * the sprite to the destination color.
 */
using UnityEngine;

public partial class UIMaskManager
{
	public class MaskUIComponent : MonoBehaviour
	{
		#region Property
		private ActionType Act
		{
			get { return m_Act; }
			set { m_Act = value; }
		}
		
		private Color DestColor
		{
			get { return m_DestColor; }
			set { m_DestColor = value; }
		}
		
		private float SrcAlpha
		{
			get
			{
				float srcAlpha;
				switch (m_Act)
				{
				case ActionType.Normal:
					srcAlpha = DestColor.a;
					break;
				case ActionType.FadeIn:
					srcAlpha = 0.0f;
					break;
				case ActionType.FadeOut:
				default:
					srcAlpha = 1.0f;
					break;
				}
				return srcAlpha;
			}
		}
		
		private Color SrcColor
		{
			get
			{
				Color color = new Color(DestColor.r, DestColor.g, DestColor.b, SrcAlpha);
				return color;
			}
		}
		
		private float FadeSpeed
		{
			get
			{
				// Example: `FadeIn` to alpha 0.6 gives (0.6 - 0) / 0.5 = 1.2 per second; `FadeOut`
				// to 0 gives -2.
				float speed = (DestColor.a - SrcAlpha) / m_TweenTime;
				return speed;
			}
		}
		
		#endregion
		
		#region Function
		public void Set(ActionType act,Color destColor)
		{
			m_DestColor = destColor;
			m_Act = act;
			SetInitColor();
			m_alpha = SrcAlpha;
			m_IsUpdate = true;
		}
		#endregion
		
		#region Help
		private const float m_TweenTime = 0.5f;
		private ActionType m_Act = ActionType.Normal;
		private Color m_DestColor = Color.white;
		private UISprite m_Pic;
		private float m_Duration = m_TweenTime;
		private float m_alpha = 0;
		private bool m_IsUpdate = false;
		
		void Update()
		{
			if(!m_IsUpdate)
			{
				return;
			}
			
			// `Normal` needs no tween; the sprite color was already set by `ApplyData`.
			if (m_Act == ActionType.Normal)
			{
				m_IsUpdate = false;
				return;
			}
			
			m_Duration = m_Duration - Time.deltaTime;
			// On expiry, snap to the exact color so frame-time rounding leaves no error.
			if(m_Duration <= 0)
			{
				if ( null != m_Pic )
				{
					m_Pic.color = DestColor;
				}
				m_IsUpdate = false;
				return;
			}

			m_alpha = m_alpha + Time.deltaTime * FadeSpeed;
			if ( null != m_Pic )
			{
				m_Pic.color = new Color(DestColor.r,DestColor.g,DestColor.b,m_alpha);
			}
		}

		private void SetInitColor()
		{
			if(null == m_Pic)
			{
				m_Pic = transform.GetComponent<UISprite>();
			}
			if (m_Act != ActionType.Normal && null != m_Pic)
			{
				m_Duration = m_TweenTime;
				m_Pic.color = SrcColor;
			}
		}
		#endregion
	}
}
