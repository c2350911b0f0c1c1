/*
 * Drives an NGUI progress bar's value in one of three ways: directly, by a timed linear tween
 * toward a target, or by an automatic fill up to full. A tween stores three things: a signed rate
 * v in units per second, the remaining time t, equal to the distance divided by v, and the target
 * svalue. Update counts t down each frame and steps the value by deltaTime * v. When t runs out,
 * Update snaps the value to svalue and fires any callback once. The owner must call Update every
 * frame for either motion to progress.
 */
using UnityEngine;
using System;

namespace Engine.CALTENO
{
	/// 进度条
    public class AdvancedProgressBar : AdvancedWidget
    {
        private UIProgressBar       slider  = null;
        private UISprite            sprite  = null;

        private Action              tweenPercentCallback = null;
        private bool                isAuto = false;
        private bool                isTween = false;
        private float               speed = 0f;
        //目标值
        private float svalue;
        //时间钟
        private float t;
        // 速度计算
        private float v = 1f;

        private const float         duration = 0.3f;

        public override void Awake(UnityEngine.Transform gameObj, string relativePath)
        {
            base.Awake(gameObj, relativePath);
       
            sprite  = gameObj.GetComponent<UISprite>();            
            slider  = gameObj.GetComponent<UIProgressBar>();
            sprite.fillAmount = 1f;
            isAuto = false;
        }

        public override void Destroy()
        {
            slider  = null;
            sprite  = null;
            tweenPercentCallback = null;

            base.Destroy();
        }

        public void ClearCallback()
        {
            tweenPercentCallback = null;
        }

        public void SetPercent(float intCeil)
        {
            Value = intCeil;
        }

	    /// <summary>
	    /// Does not clamp the target. Example: value 0.8, target 0.2, v 2 gives this.v -2 and t =
	    /// (0.2 - 0.8) / -2 = 0.3 seconds.
	    /// </summary>
	    public void SetTweenPercent(float intCeil,float v)
        {
            if (intCeil > slider.value)
                this.v = v;
            else
                this.v = -v;

            t = (intCeil - slider.value) / this.v;
            svalue = intCeil;
            isTween = true;
        }

        private float Value
        {
            set
            {
                slider.value = value;
                // Any value at or below float.Epsilon hides the foreground widget entirely, so an
                // empty bar draws no fill.
                if (value <= float.Epsilon)
                {
                    slider.foregroundWidget.alpha = 0;
                }
                else
                {
                    if (slider.alpha <= 1)
                    {
                        slider.foregroundWidget.alpha = 1;
                    }	                
                }		
            }
        }

        public void SetTweenPercentWithCallback(float intCeil,Action callback = null,float v = 1f)
        {
            // Unlike SetTweenPercent, this clamps the target to 0..1 before the rate and duration
            // are derived. Example: value 0.2, target 0.8, v 1 gives t = 0.6 seconds.
            intCeil = Mathf.Clamp01(intCeil);
            if (intCeil > slider.value)
                this.v = v;
            else
                this.v = -v;

            t = (intCeil - slider.value) / this.v;
            svalue = intCeil;
            tweenPercentCallback = callback;
            isTween = true;
        }

        public void AutoIncrease(float num)
        {
            isAuto = true;
            // The speed is chosen so the bar reaches 1 after num seconds. Example: value 0.4 and
            // num 3 give 0.2 per second.
            speed = (1f - slider.value) / num;
        }

        /// <summary>
        /// Stops both motions where they are; the value and any pending callback are left
        /// untouched.
        /// </summary>
        public void Reset()
        {
            isTween = false;
            isAuto = false;
        }

        public override void Update()
        {                   
            if (isTween)
            {
                t -= Time.deltaTime;
                if (t <= 0f)
                {
                    Value = svalue;
                    if (tweenPercentCallback != null)
                    {
                        // The callback is cleared before it is invoked, so each callback fires
                        // only once.
                        Action temp = tweenPercentCallback;
                        tweenPercentCallback = null;
                        temp();
                    }
                    isTween = false;
                    t = 0f;
                }
                else
                {
                    Value = slider.value + Time.deltaTime * v;
                }
            }
            // The auto fill runs independently of the tween, so both can add to the value in the
            // same frame.
            if (isAuto)
            {
                Value = slider.value + UnityEngine.Time.deltaTime * speed;
                if (slider.value >= 1f)
                {
                    isAuto = false;
                }
            }
        }
    }
}
