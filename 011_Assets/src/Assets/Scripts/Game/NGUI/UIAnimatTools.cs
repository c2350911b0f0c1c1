/*
 * Static helpers that attach NGUI tweeners (TweenAlpha, TweenScale, MixedTween) to a GameObject,
 * configure them and start them. AddFlash, TweenHide and TweenShow use curves written into the
 * code. TweenScaleShow and the two MixTween methods instead look up a scene object by
 * StyleStoreNodeName, take its AnimationCurveStore, and pass an EAnimStyle to the private Set
 * helpers, which copy the first stored entry for that style into the component. Every public
 * method reuses a tweener already on the object rather than adding a second one, so repeated calls
 * replay the same component.
 */
using UnityEngine;

namespace Engine.CALTENO
{
    public static class UIAnimatTools
    {
        /// <summary>
        /// Found with GameObject.Find on every store-driven call, so the store node must exist and
        /// be active in the scene when these methods run.
        /// </summary>
        private const string StyleStoreNodeName = "anim_style_node";

        /// <summary>
        /// Copies from, to, duration, curve and style from the style's first TweenAlphaStruct into
        /// the tween; when the tween or the style's alpha list is null it logs and returns, and the
        /// tween keeps its previous settings.
        /// </summary>
        private static void SetTweenAlphaData(AnimationCurveStore m_AnimStore, TweenAlpha m_TweenAlpha, EAnimStyle style)
        {
            StyleItem dataItem = m_AnimStore.GetStyleByEnum(style);
            if (m_AnimStore == null)
            {
                Debug.LogWarning("not found AnimationCurveStore component");
                return;
            }
            if (m_TweenAlpha == null)
            {
                Debug.LogWarning("not found m_TweenScale");
                return;
            }

            if (dataItem.tweenAlphas == null)
            {
                UnityEngine.Debug.Log("not found dataItem.tweenAlphas");
                return;
            }

            // Only index 0 is read; any further entries in the list have no effect here.
            TweenAlphaStruct[] Curvestructs = dataItem.tweenAlphas.ToArray();
            TweenAlphaStruct AlphaStruct = null;

            AlphaStruct = Curvestructs[0];

            m_TweenAlpha.from = AlphaStruct.From;
            m_TweenAlpha.to = AlphaStruct.To;
            m_TweenAlpha.duration = AlphaStruct.Duration;
            m_TweenAlpha.animationCurve = new AnimationCurve(AlphaStruct.AnimKeyFrames);
            m_TweenAlpha.style = AlphaStruct.Style;
        }

        /// <summary>
        /// Same pattern as SetTweenAlphaData but for scale: the first TweenScaleStruct of the style
        /// supplies from, to, duration, curve and style.
        /// </summary>
        private static void SetTweenScaleData(AnimationCurveStore m_AnimStore, TweenScale m_TweenScale, EAnimStyle style)
        {
            StyleItem dataItem = m_AnimStore.GetStyleByEnum(style);
            if (m_AnimStore == null)
            {
                Debug.LogWarning("not found AnimationCurveStore component");
                return;
            }
            if (m_TweenScale == null)
            {
                Debug.LogWarning("not found m_TweenScale");
                return;
            }

            if (dataItem.tweenScales == null)
            {
                UnityEngine.Debug.Log("not found dataItem.tweenScales");
                return;
            }

            // As with alpha, only the first scale entry of the style is used.
            TweenScaleStruct[] Curvestructs = dataItem.tweenScales.ToArray();
            TweenScaleStruct scaleStruct = null;
            scaleStruct = Curvestructs[0];

            m_TweenScale.from = scaleStruct.From;
            m_TweenScale.to = scaleStruct.To;
            m_TweenScale.duration = scaleStruct.Duration;
            m_TweenScale.animationCurve = new AnimationCurve(scaleStruct.AnimKeyFrames);
            m_TweenScale.style = scaleStruct.Style;
        }

        /// <summary>
        /// Copies every setting of the style's first MixStruct into the MixedTween, including
        /// position and scale flags, durations, delays, curves, endpoints and the alpha durations.
        /// The next PlayScale call uses these values.
        /// </summary>
        private static void SetStyleData(AnimationCurveStore m_AnimStore, MixedTween m_MixTween, EAnimStyle style)
        {
            StyleItem dataItem = m_AnimStore.GetStyleByEnum(style);
            if (m_AnimStore == null)
            {
                Debug.LogWarning("not found AnimationCurveStore component");
                return;
            }
            if (m_MixTween == null)
            {
                Debug.LogWarning("not found m_MixTween");
                return;
            }

            if (dataItem.mixs == null)
            {
                UnityEngine.Debug.Log("not found dataItem.mixs");
                return;
            }

            // Only the first MixStruct of the style is applied.
            MixStruct[] Curvestructs = dataItem.mixs.ToArray();
            MixStruct mixStruct = null;
            mixStruct = Curvestructs[0];

            m_MixTween.IgnoreTime = mixStruct.IgnoreTime;
            m_MixTween.UseTweenPos = mixStruct.UseTweenPos;
            m_MixTween.UseTweenScale = mixStruct.UseTweenScale;
            m_MixTween.PosDuration = mixStruct.PosDuration;
            m_MixTween.ScaleDuration = mixStruct.ScaleDuration;
            m_MixTween.PosStartDelay = mixStruct.PosStartDelay;
            m_MixTween.ScaleStartDelay = mixStruct.ScaleStartDelay;
            m_MixTween.PosAnimTween = new AnimationCurve(mixStruct.PosAnimTween);
            m_MixTween.ScaleAnimTween = new AnimationCurve(mixStruct.ScaleAnimTween);
            m_MixTween.BeginPos = mixStruct.BeginPos;
            m_MixTween.EndPos = mixStruct.EndPos;
            m_MixTween.BeginScale = mixStruct.BeginScale;
            m_MixTween.EndScale = mixStruct.EndScale;
            m_MixTween.m_PlayTween = mixStruct.PlayTween;
            m_MixTween.UsePosCurve = mixStruct.UsePosCurve;
            m_MixTween.UseScaleCurve = mixStruct.UseScaleCurve;
            m_MixTween.BeginAlphaDuration = mixStruct.BeginAlphaDuration;
            m_MixTween.EndAlphaDuration = mixStruct.EndAlphaDuration;

        }

        /// <summary>
        /// 添加呼吸效果
        /// </summary>
        public static void AddFlash(GameObject go, string style, float dura)
        {
            // Only a newly added TweenAlpha gets from 1, to 0.3 and the rise-and-fall curve. An
            // existing one keeps its own values and is rewound, while duration and style are set
            // again on every call.
            TweenAlpha tweenalpha = go.GetComponent<TweenAlpha>();
            if (tweenalpha == null)
            {
                tweenalpha = go.AddComponent<TweenAlpha>();
                tweenalpha.from = 1.0f;
                tweenalpha.to = 0.3f;

                Keyframe[] keyFrames = null;
                // Curve values are 0 at time 0, 1 at 0.5 and 0 at 1. With from 1 and to 0.3, alpha
                // therefore dims to 0.3 at half the duration and returns to 1 at the end: one
                // breath per duration.
                keyFrames = new Keyframe[]{
					new Keyframe(0.0f,0.0f,1.0f,0),
					new Keyframe(0.5f,1.0f,0.0f,0.0f),
					new Keyframe(1.0f,0.0f,1.0f,0.0f)
				};

                tweenalpha.animationCurve = new AnimationCurve(keyFrames);
            }
            else
            {
                tweenalpha.ResetToBeginning();
            }
            tweenalpha.duration = dura;
            // Only "Once" and "Loop" are recognised; any other string, null included, falls to the
            // default and plays once.
            switch (style)
            {
                case "Once":
                    tweenalpha.style = UITweener.Style.Once;
                    break;
                case "Loop":
                    tweenalpha.style = UITweener.Style.Loop;
                    break;
                default:
                    tweenalpha.style = UITweener.Style.Once;
                    break;
            }


            tweenalpha.PlayForward();
        }

        /// <summary>
        /// 移除呼吸效果
        /// </summary>
        public static void RemoveFlash(GameObject go)
        {
            // Rewinding first samples the tween at its start, which is alpha 1 for a tween built
            // by AddFlash, so the widget is not left dimmed. The component itself is destroyed at
            // the end of the frame.
            TweenAlpha tweenalpha = go.GetComponent<TweenAlpha>();
            if (tweenalpha != null)
            {
                tweenalpha.ResetToBeginning();
                GameObject.Destroy(tweenalpha);
            }
        }

        /// <summary>
        /// 添加关闭动画
        /// </summary>
        public static TweenAlpha TweenHide(GameObject go, EventDelegate.Callback onFinish)
        {
            // The braces after the if form a plain block, not the if's body, so from 1, to 0, the
            // 0.5 s duration, the curve and Once are applied on every call, to a reused component
            // as well.
            TweenAlpha tweenalpha = go.GetComponent<TweenAlpha>();
            if (tweenalpha == null) tweenalpha = go.AddComponent<TweenAlpha>();
            {
                tweenalpha.from = 1.0f;
                tweenalpha.to = 0f;
                tweenalpha.duration = 0.5f;
                Keyframe[] keyframes = new Keyframe[]{
					new Keyframe(0f,0f,2f,2f),
					new Keyframe(0.08882531f,0.5048865f,2.356619f,2.356619f),
					new Keyframe(0.2088551f,0.7122775f,1.256466f,1.256466f),
					new Keyframe(1f,1f,0f,0f)
				};
                tweenalpha.animationCurve = new AnimationCurve(keyframes);
                tweenalpha.style = UITweener.Style.Once;
            }
            // Rewinding before playing makes a finished or half-played fade start again from alpha
            // 1. SetOnFinished then replaces any earlier finish callbacks with onFinish.
            tweenalpha.ResetToBeginning();
            tweenalpha.PlayForward();
            tweenalpha.SetOnFinished(onFinish);
            return tweenalpha;
        }

        /// <summary>
        /// 显示出来的动画
        /// </summary>
        public static TweenScale TweenShow(GameObject go)
        {
            // Rewinding any TweenAlpha restores its start value, which is alpha 1 for one built by
            // TweenHide, so a hidden widget becomes visible before scaling in.
            TweenAlpha tweenAlpha = go.GetComponent<TweenAlpha>();
            if (tweenAlpha != null)
            {
                tweenAlpha.ResetToBeginning();
            }
            TweenScale tweenscale = go.GetComponent<TweenScale>();
            // Settings are applied only when the TweenScale is new. The curve starts near 0.76,
            // peaks near 1.05 and ends at 1, so with from 0 and to 1 the widget appears at about
            // three-quarter size, overshoots slightly and settles at full size over 0.5 s.
            if (tweenscale == null)
            {
                tweenscale = go.AddComponent<TweenScale>();
                tweenscale.from = new Vector3(0f, 0f, 0f);
                tweenscale.to = new Vector3(1.0f, 1.0f, 1.0f);
                tweenscale.duration = 0.5f;
                Keyframe[] keyframes = new Keyframe[]{
					new Keyframe(0f,0.756318f,0f,1f),
					new Keyframe(0.35709906f,0.9793348f,0.29782385f,0.29782385f),
					new Keyframe(0.7389255f,1.0498775f,-0.15408055f,-0.15408055f),
					new Keyframe(1f,1f,-0.4128838f,-0.4128838f)
				};
                tweenscale.animationCurve = new AnimationCurve(keyframes);
                tweenscale.style = UITweener.Style.Once;
            }
            tweenscale.ResetToBeginning();
            tweenscale.PlayForward();
            return tweenscale;
        }

        /// <summary>
        /// 显示出来的动画
        /// </summary>
        public static TweenScale TweenScaleShow(GameObject go)
        {
            // Plays a scale and an alpha tween together using the store's TweenShow style. The
            // scale settings are read from the store only when the TweenScale is first added, but
            // the alpha settings are reapplied on every call.
            EAnimStyle animStyle = EAnimStyle.TweenShow;
            TweenScale tweenscale = go.GetComponent<TweenScale>();
            TweenAlpha tweenalpha = go.GetComponent<TweenAlpha>();

            if (tweenscale == null)
            {
                GameObject animStoreObj = GameObject.Find(StyleStoreNodeName);
                tweenscale = go.AddComponent<TweenScale>();
                // If the node is missing, null is returned after the TweenScale has already been
                // added. A later call then finds that component and skips this configuration.
                if (animStoreObj == null)
                {
                    Debug.LogWarning(string.Format("not found {0} Node",StyleStoreNodeName));
                    return null;
                }
                AnimationCurveStore animStore = animStoreObj.GetComponent<AnimationCurveStore>();

                if (animStore == null)
                {
                    Debug.LogWarning("not found AnimationCurveStore component");
                    return null;
                }

                SetTweenScaleData(animStore, tweenscale, animStyle);
            }

            if (tweenalpha == null) tweenalpha = go.AddComponent<TweenAlpha>();
            // Clearing onFinished drops any finish callback left on the alpha tween, for example
            // by TweenHide, so showing does not fire it.
            tweenalpha.onFinished.Clear();
            {
                GameObject animStoreObj = GameObject.Find(StyleStoreNodeName);
                if (animStoreObj == null)
                {
                    Debug.LogWarning(string.Format("not found {0} Node", StyleStoreNodeName));
                    return null;
                }
                AnimationCurveStore animStore = animStoreObj.GetComponent<AnimationCurveStore>();

                if (animStore == null)
                {
                    Debug.LogWarning("not found AnimationCurveStore component");
                    return null;
                }

                SetTweenAlphaData(animStore,tweenalpha,animStyle);
            }

            // Both tweens are rewound and started in the same frame, so scale and fade run in
            // step; only the scale tween is returned.
            tweenscale.ResetToBeginning();
            tweenscale.PlayForward();
            tweenalpha.ResetToBeginning();
            tweenalpha.PlayForward();
            return tweenscale;
        }

        /// <summary>
        /// 显示出来的动画
        /// </summary>
        public static MixedTween MixTweenShow(GameObject go)
        {
            // Reads the store's TweenShow settings only when the MixedTween is first added. A
            // reused component plays whatever settings it already holds, which are the TweenHide
            // settings if MixTweenHide ran last.
            EAnimStyle animStyle = EAnimStyle.TweenShow;
            MixedTween mixTween = go.GetComponent<MixedTween>();
            if (mixTween == null)
            {
                GameObject animStoreObj = GameObject.Find(StyleStoreNodeName);
                mixTween = go.AddComponent<MixedTween>();
                if (animStoreObj == null)
                {
                    UnityEngine.Debug.LogWarning(string.Format("not found {0} Node", StyleStoreNodeName));
                    return null;
                }
                AnimationCurveStore animStore = animStoreObj.GetComponent<AnimationCurveStore>();

                if (animStore == null)
                {
                    UnityEngine.Debug.LogWarning("not found AnimationCurveStore component");
                    return null;
                }

                SetStyleData(animStore, mixTween, animStyle);
            }
            // Played on every call that gets this far, whether the component is new or reused.
            mixTween.PlayScale(null,0f,0f);
            return mixTween;
        }

        /// <summary>
        /// 隐藏出来的动画
        /// </summary>
        public static MixedTween MixTweenHide(GameObject go)
        {
            // Unlike MixTweenShow, this reapplies the store's TweenHide settings on every call, so
            // a reused MixedTween always hides with the stored values.
            EAnimStyle animStyle = EAnimStyle.TweenHide;
            GameObject animStoreObj = GameObject.Find(StyleStoreNodeName);
            MixedTween mixTween = go.GetComponent<MixedTween>();
            if (mixTween == null)
            {                
                mixTween = go.AddComponent<MixedTween>();
            }
            // When the node or store is missing, the MixedTween added above stays on the object
            // and null is returned.
            if (animStoreObj == null)
            {
                UnityEngine.Debug.LogWarning(string.Format("not found {0} Node", StyleStoreNodeName));
                return null;
            }
            AnimationCurveStore animStore = animStoreObj.GetComponent<AnimationCurveStore>();

            if (animStore == null)
            {
                UnityEngine.Debug.LogWarning("not found AnimationCurveStore component");
                return null;
            }

            SetStyleData(animStore, mixTween, animStyle);
            mixTween.PlayScale(null,0f,0f);
            return mixTween;
        }
    }
}
