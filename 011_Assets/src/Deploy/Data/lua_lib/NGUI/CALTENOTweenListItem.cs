/*
 * Animates one list item with NGUI tweens. UpScale grows it to unit scale and raises its widgets'
 * depth, LowerScale shrinks it back to scaleV and lowers the depth, and TweenMove slides it to a
 * new position. Each start clears a static flag that the tween's finish callback sets again.
 * GetIsTween therefore reports true only once all three kinds have finished, across every
 * instance.
 */
using UnityEngine;
using Engine.Utility;

namespace Engine.CALTENO
{
	/// <summary>
	/// CALTENOTweenListItem.
	/// </summary>
	public class CALTENOTweenListItem : CALTENOWidget
	{
        public Vector3 scaleV;

        private float t = 0.5f;

        /// <summary>
        /// These flags are static and so are shared by every list item: flag 1 tracks UpScale, flag
        /// 2 LowerScale and flag 3 TweenMove.
        /// </summary>
        static bool IsTween1 = true;
        static bool IsTween2 = true;
        static bool IsTween3 = true;
		
		/// <summary>
		/// Raises the awake event.
		/// </summary>
		protected override void OnAwake()
		{
			base.OnAwake();
			// scaleV is the resting scale. It is applied at once here and is also LowerScale's
			// tween target.
			gameObject.transform.localScale = this.scaleV;
		}

        public static bool GetIsTween() 
        {
            return (IsTween1 && IsTween2 && IsTween3);
        }

        private void TweenCallBack1()
        {
            IsTween1 = true;
        }

        private void TweenCallBack2()
        {
            IsTween2 = true;
        }

        private void TweenCallBack3()
        {
            IsTween3 = true;
        }

		/// <summary>
		/// LowerScale (shrink).
		/// </summary>
		public void LowerScale()
		{
            UIWidget[] uiwidgets = transform.GetComponentsInChildren<UIWidget>();
            for ( int i = 0; i < uiwidgets.Length; i++ ) 
            {
                // Paired with UpScale's +20, so an UpScale followed by a LowerScale returns a
                // widget of depth 5 to 5 (5, then 25, then 5). Two UpScales in a row give +40.
                uiwidgets[i].depth -= 20;
            }

            IsTween2 = false;
            EventDelegate.Add(
                TweenScale.Begin(gameObject,t, scaleV).onFinished,
                TweenCallBack2
            );
		}

		/// <summary>
		/// Move（txt）.
		/// </summary>
		/// <param name="v">Item position.</param>
		public void Move(Vector3 v)
		{
			// Moves the item instantly without a tween and leaves the static flags untouched.
			gameObject.transform.localPosition = v;
		}

		/// <summary>
		/// TweenMove with textures.
		/// </summary>
		/// <param name="v">Item position.</param>
		public void TweenMove(Vector3 v)
		{
			IsTween3 = false;
			EventDelegate.Add(
				TweenPosition.Begin(gameObject,t,v).onFinished, 
				TweenCallBack3);
		}

		/// <summary>
		/// UpScale (m display).
		/// </summary>
		public void UpScale()
		{
            UIWidget[] uiwidgets = transform.GetComponentsInChildren<UIWidget>();
            for ( int i = 0; i < uiwidgets.Length; i++ ) 
            {
                uiwidgets[i].depth += 20;
            } 

            IsTween1 = false;
            EventDelegate.Add(
				TweenScale.Begin(gameObject,t, new Vector3(1.0f, 1.0f, 1.0f)).onFinished,
				TweenCallBack1);
		}
	}
}
