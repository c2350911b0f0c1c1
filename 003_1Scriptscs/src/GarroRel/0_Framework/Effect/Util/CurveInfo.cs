/*
 * Serializable settings for one animation curve and the kind of property it targets. m_ApplyType
 * picks how many value slots apply, their labels and a default value scale. GetClone and CopyTo
 * duplicate the curve's keys and wrap modes along with the other settings. The range helpers
 * return rectangles for drawing or editing the curve over normalized time, and NormalizeCurveTime
 * clamps key times into 0 to 1.
 */
using System;
using UnityEngine;

namespace Engine.Effect.Util {
    [Serializable]
    public class CurveInfo {
        public enum APPLY_TYPE : int {
            NONE = 0,
            POSITION = 1,
            ROTATION = 2,
            SCALE = 3,
            MATERIAL_COLOR = 4,
            TEXTUREUV = 5,
            MESH_COLOR = 6
        }

        /// <summary>
        /// Holds one label per APPLY_TYPE value, in the enum's order.
        /// </summary>
        public static string[] m_TypeName =
        {
            "None",
            "Position",
            "Rotation",
            "Scale",
            "MaterialColor",
            "TextureUV",
            "MeshColor"
        };

        public bool m_bEnabled = true;
        public string m_CurveName = "";
        public AnimationCurve m_AniCurve = new AnimationCurve();
        public APPLY_TYPE m_ApplyType = APPLY_TYPE.POSITION;
        /// <summary>
        /// GetClone and CopyTo copy this array's full length into the target's array, so the target
        /// array must be at least as long.
        /// </summary>
        public bool[] m_bApplyOption = {false, true, false, false};
        public float m_fValueScale = 1f;
        public bool m_bRecursively = false;
        public int m_nTag;
        public int m_nSortGroup;
        public Vector4 m_OriginalValue;
        public Vector4 m_BeforeValue;
        public Vector4 m_FromColor = Color.white;
        public Vector4 m_ToColor = Color.white;
        public Vector4[] m_ChildOriginalColorValues;
        public Vector4[] m_ChildBeforeColorValues;
        public Vector4[] m_ClonedBeforeValue = new Vector4[0];
        /// <summary>
        /// Margin fraction used to pad the draw ranges.
        /// </summary>
        protected const float m_fOverDraw = 0.2f;

        public bool IsEnabled() {
            return m_bEnabled;
        }

        public void SetEnabled(bool bEnable) {
            m_bEnabled = bEnable;
        }

        public string GetCurveName() {
            return m_CurveName;
        }

        /// <summary>
        /// The curve is rebuilt from its keys so the clone does not share an AnimationCurve with
        /// this one. m_OriginalValue, m_BeforeValue and the child and cloned value arrays are not
        /// copied and keep their defaults.
        /// </summary>
        public CurveInfo GetClone() {
            var newInfo = new CurveInfo() {
                           m_AniCurve = new AnimationCurve(m_AniCurve.keys) {
                                            postWrapMode = m_AniCurve.postWrapMode,
                                            preWrapMode = m_AniCurve.preWrapMode
                                        },
                           m_bEnabled = this.m_bEnabled,
                           m_CurveName = this.m_CurveName,
                           m_ApplyType = this.m_ApplyType
                       };

            Array.Copy(m_bApplyOption, newInfo.m_bApplyOption, m_bApplyOption.Length);
            newInfo.m_fValueScale = m_fValueScale;
            newInfo.m_bRecursively = m_bRecursively;
            newInfo.m_FromColor = m_FromColor;
            newInfo.m_ToColor = m_ToColor;
            newInfo.m_nTag = m_nTag;
            newInfo.m_nSortGroup = m_nSortGroup;
            return newInfo;
        }

        /// <summary>
        /// Same copy as GetClone, but into an existing target; the target's m_CurveName and stored
        /// values are left unchanged.
        /// </summary>
        public void CopyTo(CurveInfo target) {
            target.m_AniCurve = new AnimationCurve(m_AniCurve.keys);
            target.m_AniCurve.postWrapMode = m_AniCurve.postWrapMode;
            target.m_AniCurve.preWrapMode = m_AniCurve.preWrapMode;
            target.m_bEnabled = this.m_bEnabled;
            target.m_ApplyType = this.m_ApplyType;
            Array.Copy(m_bApplyOption, target.m_bApplyOption, m_bApplyOption.Length);
            target.m_fValueScale = m_fValueScale;
            target.m_bRecursively = m_bRecursively;
            target.m_FromColor = m_FromColor;
            target.m_ToColor = m_ToColor;
            target.m_nTag = m_nTag;
            target.m_nSortGroup = m_nSortGroup;
        }

        /// <summary>
        /// NONE, or any other value, returns 0. SCALE uses 3 slots and TEXTUREUV uses 2.
        /// </summary>
        public int GetValueCount() {
            switch (m_ApplyType) {
                case CurveInfo.APPLY_TYPE.POSITION:
                return 4;
                case CurveInfo.APPLY_TYPE.ROTATION:
                return 4;
                case CurveInfo.APPLY_TYPE.SCALE:
                return 3;
                case CurveInfo.APPLY_TYPE.MATERIAL_COLOR:
                return 4;
                case CurveInfo.APPLY_TYPE.TEXTUREUV:
                return 2;
                case CurveInfo.APPLY_TYPE.MESH_COLOR:
                return 4;
            }

            return 0;
        }

        /// <summary>
        /// nIndex must be 0 to 3, or the array access throws. Unused slots return empty names, and
        /// the fourth slot of POSITION and ROTATION is World.
        /// </summary>
        public string GetValueName(int nIndex) {
            string[] itemList;
            switch (m_ApplyType) {
                case APPLY_TYPE.POSITION:
                case APPLY_TYPE.ROTATION:
                itemList = new string[] {"X", "Y", "Z", "World"};
                break;
                case APPLY_TYPE.SCALE:
                itemList = new string[] {"X", "Y", "Z", ""};
                break;
                case APPLY_TYPE.MATERIAL_COLOR:
                itemList = new string[] {"R", "G", "B", "A"};
                break;
                case APPLY_TYPE.TEXTUREUV:
                itemList = new string[] {"X", "Y", "", ""};
                break;
                case APPLY_TYPE.MESH_COLOR:
                itemList = new string[] {"R", "G", "B", "A"};
                break;
                default:
                itemList = new string[] {"", "", "", ""};
                break;
            }

            return itemList[nIndex];
        }

        /// <summary>
        /// MATERIAL_COLOR, MESH_COLOR and NONE keep the current scale.
        /// </summary>
        public void SetDefaultValueScale() {
            switch (m_ApplyType) {
                case CurveInfo.APPLY_TYPE.POSITION:
                m_fValueScale = 1f;
                break;
                case CurveInfo.APPLY_TYPE.ROTATION:
                m_fValueScale = 360f;
                break;
                case CurveInfo.APPLY_TYPE.SCALE:
                m_fValueScale = 1f;
                break;
                case CurveInfo.APPLY_TYPE.TEXTUREUV:
                m_fValueScale = 10f;
                break;
            }
        }

        /// <summary>
        /// With the 0.2 margin this spans x from -0.2 to 1.2 and y from -1.2 to 1.2.
        /// </summary>
        public Rect GetFixedDrawRange() {
            return new Rect(-m_fOverDraw, -1.2f, 1f + 2f * m_fOverDraw, 2f * 1.2f);
        }

        /// <summary>
        /// The range starts as an empty Rect at the origin, so it always includes y = 0, and key
        /// values plus 20 samples at t = 0, 0.05, ... 0.95 widen it. Padding is applied one edge at
        /// a time, so the second edge uses the already widened size. Values -0.5 to 1.5 give yMin
        /// -0.5 - 2 * 0.2 = -0.9, then yMax 1.5 + 2.4 * 0.2 = 1.98, and x runs from -0.2 to 1.24.
        /// </summary>
        public Rect GetVariableDrawRange() {
            var range = new Rect();
            for (int i = 0; i < m_AniCurve.keys.Length; i++) {
                range.yMin = Mathf.Min(range.yMin, m_AniCurve[i].value);
                range.yMax = Mathf.Max(range.yMax, m_AniCurve[i].value);
            }

            int DRAW_STEPS = 20;
            for (int i = 0; i < DRAW_STEPS; i++) {
                float fValue = m_AniCurve.Evaluate(i / (float)DRAW_STEPS);
                range.yMin = Mathf.Min(range.yMin, fValue);
                range.yMax = Mathf.Max(range.yMax, fValue);
            }

            range.xMin = 0;
            range.xMax = 1;
            range.xMin -= range.width * m_fOverDraw;
            range.xMax += range.width * m_fOverDraw;
            range.yMin -= range.height * m_fOverDraw;
            range.yMax += range.height * m_fOverDraw;
            return range;
        }

        /// <summary>
        /// Spans time 0 to 1 and values -1 to 1.
        /// </summary>
        public Rect GetEditRange() {
            return new Rect(0, -1, 1, 2);
        }

        /// <summary>
        /// Each key time is clamped to 0..1, so 1.3 becomes 1 and -0.2 becomes 0. A moved key is
        /// removed and added again, and the scan restarts at index 0 because AddKey re-sorts the
        /// keys. If a key already sits at the clamped time, AddKey rejects the new one and that key
        /// is lost.
        /// </summary>
        public void NormalizeCurveTime() {
            int i = 0;
            while (i < m_AniCurve.keys.Length) {
                var keyframe = m_AniCurve[i];
                float leftClamped = Mathf.Max(0, keyframe.time);
                float totalClamped = Mathf.Min(1, Mathf.Max(leftClamped, keyframe.time));
                if (totalClamped != keyframe.time) {
                    var newKeyframe = new Keyframe(totalClamped, keyframe.value, keyframe.inTangent, keyframe.outTangent);
                    m_AniCurve.RemoveKey(i);
                    i = 0;
                    m_AniCurve.AddKey(newKeyframe);
                    continue;
                }

                i++;
            }
        }
    }
}
