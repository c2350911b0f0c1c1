/*
 * The camera components are plain objects that this singleton owns. Awake builds the list that
 * Current scans, while the shake is held apart and applied last. Each LateUpdate first removes the
 * previous frame's shake offset, so offsets never add up. Tracks and clips load asynchronously
 * through AssetSpawnManager. They are cached by name, and every spawned object is recorded so that
 * Clear can unspawn it. Init must run once the scene's main camera exists; until then most setters
 * log and do nothing. Render-texture cameras are children of this object, kept per texture up to a
 * cap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine.Resource;
using Game.Common;

namespace Game.CameraCT
{
    // The game's camera: each frame, after everything has moved, the highest-priority running camera component places the
    // main camera (animation over road over third-person follow), then the field of view and a shake are applied.
    // Also render-texture cameras for the UI, the dark-scene mask, culling/depth/background. Lua drives it (LuaCameraManager).
    public class CameraManager : SingletonMonoBehaviour<CameraManager>
    {
        /// <summary>
        /// SetCullScene sets or clears just this bit and leaves every other layer as it is.
        /// </summary>
        const int SceneLayers = 1; // the scene's objects are on the Default layer

        Camera m_Main, m_MaskCam;
        /// <summary>
        /// UIMaskManager's handle for the open dark-scene mask. 0 means none is open, which
        /// SetMaskCameraState and Clear both test.
        /// </summary>
        int m_MaskIndex;
        readonly CameraFollow m_Follow = new CameraFollow();
        readonly CameraRoadByFile m_Road = new CameraRoadByFile();
        readonly CameraAnim m_Anim = new CameraAnim();
        readonly CameraShakeComponent m_Shake = new CameraShakeComponent();
        /// <summary>
        /// Holds only the three components that place the camera. The shake stays out of the
        /// priority choice and runs on top of whichever component won.
        /// </summary>
        ICameraComponent[] m_Components;
        CameraShakeComponent.CameraShakeData[] m_ShakeDatas = new CameraShakeComponent.CameraShakeData[0];

        /// <summary>
        /// Starting values come from GameConfig. FovAccSpeed is in degrees per second, because it
        /// scales Time.deltaTime in MoveTowards.
        /// </summary>
        float m_BaseFov = GameConfig.CamCurFoV, m_AnimFov = GameConfig.CamAnimFoV, m_FovAccSpeed = GameConfig.CamFovAccSpeed;
        /// <summary>
        /// m_FovT is seconds since SetFOV; -1 means no override is active.
        /// </summary>
        float m_FovFrom, m_FovTo, m_FovTime, m_FovHold, m_FovT = -1;

        int m_MaxRT = 4;
        readonly Dictionary<LuaRenderTexture, Camera> m_RTs = new Dictionary<LuaRenderTexture, Camera>();
        readonly Dictionary<string, CameraTrack> m_Tracks = new Dictionary<string, CameraTrack>();
        readonly Dictionary<string, AnimationClip> m_Clips = new Dictionary<string, AnimationClip>();
        readonly List<UnityEngine.Object> m_Assets = new List<UnityEngine.Object>();

        public Camera Main { get { return m_Main; } }

        public float FovAccSpeed { set { m_FovAccSpeed = value; } }

        public float FoV { get { return m_BaseFov; } }

        /// <summary>
        /// A component must have strictly greater priority to win, so on a tie the earlier entry in
        /// m_Components is kept. Returns null when nothing is running.
        /// </summary>
        ICameraComponent Current
        {
            get
            {
                ICameraComponent cur = null;
                foreach (ICameraComponent c in m_Components)
                    if (c.Running && (cur == null || c.Priority > cur.Priority)) cur = c;
                return cur;
            }
        }

        void Awake()
        {
            // Built in Awake so that Clear, Current and StopCurCamera work even before Init.
            m_Components = new ICameraComponent[] { m_Follow, m_Road, m_Anim };
        }

        public void Init()
        {
            m_Main = Camera.main;
            GameObject mask = GameObject.Find(GameConfig.CamMaskUINode);
            m_MaskCam = mask != null ? mask.GetComponent<Camera>() : null;
            if (m_Main == null)
            {
                GameLog.LogWarning("CameraManager.Init: no camera tagged MainCamera");
                return;
            }
            m_Main.fieldOfView = m_BaseFov;
            m_Main.clearFlags = CameraClearFlags.SolidColor;
            m_Main.backgroundColor = GameConfig.CamBkColor;
        }

        public void Final()
        {
            Clear();
            m_Main = null;
            m_MaskCam = null;
        }

        public override void Clear()
        {
            foreach (ICameraComponent c in m_Components) c.Stop();
            if (m_MaskIndex != 0) SetMaskCameraState(false);
            m_Shake.Stop();
            if (m_Main != null) m_Shake.Restore();
            // Iterates over a copy because ReleaseLuaRT removes entries from m_RTs.
            foreach (LuaRenderTexture rt in new List<LuaRenderTexture>(m_RTs.Keys)) ReleaseLuaRT(rt);
            // Every asset that Load spawned goes back to the spawn manager. The caches are then
            // emptied so later requests load again.
            foreach (UnityEngine.Object asset in m_Assets) AssetSpawnManager.Instance.UnspawnAsset(asset);
            m_Assets.Clear();
            m_Tracks.Clear();
            m_Clips.Clear();
        }

        void LateUpdate()
        {
            if (m_Main == null) return;
            // Order matters. First undo last frame's shake offset, then let the leading component
            // place the camera, then blend the field of view (toward the animation value only
            // while an AnimCam component leads), then add a fresh shake on top. Without the
            // Restore, offsets would pile up whenever no component rewrites the position.
            m_Shake.Restore();
            ICameraComponent cur = Current;
            if (cur != null) cur.UpdateCamera();
            UpdateFov(cur != null && cur.GetCameraType() == ECameraType.AnimCam);
            if (m_Shake.Running) m_Shake.UpdateCamera();
        }

        Camera MainFor(string what)
        {
            // Logs and returns null when Init found no camera, so callers can bail out with one
            // check.
            if (m_Main == null) GameLog.LogWarning("CameraManager." + what + ": no main camera (Init first)");
            return m_Main;
        }

        #region follow and sight
        public void ThirdFollow(Transform target)
        {
            // Road and animation are stopped so that follow becomes the leading component,
            // whatever their priorities.
            m_Road.Stop();
            m_Anim.Stop();
            m_Follow.Follow(target);
        }

        public void ChangeCameraSight(float x, float y, float direct, float time)
        {
            // x and y pan the look point, and direct is a yaw in degrees about the target. The
            // view tweens from its current value over time.
            m_Follow.ChangeView(x, y, direct, time);
        }

        public void ChangeCameraZoom(float distFactor)
        {
            m_Follow.Zoom = distFactor;
        }

        public void SetSight(float sight)
        {
            // CameraFollow clamps the value to the preset range and cancels a running sight tween.
            // Fractions blend neighbouring presets; for example, 1.5 lies halfway between (5,10)
            // and (8,15), giving height 6.5 and distance 12.5.
            m_Follow.Sight = sight;
        }

        public void SetSightByIndex(int idx)
        {
            if (IsSight(idx, "SetSightByIndex")) m_Follow.Sight = idx;
        }

        public float GetSight()
        {
            return m_Follow.Sight;
        }

        public void TweenSight(int idx, float time)
        {
            if (IsSight(idx, "TweenSight")) m_Follow.TweenSight(idx, time, false);
        }

        public void RoundTweenSight(int idx, float time)
        {
            // The round tween reaches the preset after time and comes back by 2 × time, ending at
            // the sight it started from.
            if (IsSight(idx, "RoundTweenSight")) m_Follow.TweenSight(idx, time, true);
        }

        bool IsSight(int idx, string what)
        {
            if (CameraFollow.IsSight(idx)) return true;
            GameLog.LogWarning(string.Format("CameraManager.{0}: no sight {1}", what, idx));
            return false;
        }

        public void SetCameraLookerState(bool state)
        {
            // Suspend keeps the target but makes follow not Running, so another component, or
            // none, takes over. Resume brings it back if it is still started.
            if (state) m_Follow.Resume(); else m_Follow.Suspend();
        }

        public void SetPlayForward(bool state)
        {
            m_Follow.PlayForward = state;
        }
        #endregion

        #region paths, animations, shakes
        public void FixPathByData(Transform target, CameraTrack track)
        {
            if (track == null || track.Count == 0)
                GameLog.LogWarning("CameraManager.FixPathByData: no key");
            else if (MainFor("FixPathByData") != null)
                m_Road.Play(target, track, CameraRoadByFile.RoadMode.Fixed);
        }

        public void FixPathByFile(Transform target, string path, CameraRoadByFile.RoadMode mode)
        {
            // Play runs in the load callback, possibly in a later frame. A cached track plays at
            // once.
            LoadTrack(path, track =>
            {
                if (track != null && MainFor("FixPathByFile") != null) m_Road.Play(target, track, mode);
            });
        }

        public void PreloadCamPath(string[] paths, Action<int, string> callback)
        {
            // left drops once per path whether the load succeeded or not. The callback gets the
            // remaining count with the finished path, so it sees 0 on the last one.
            int left = paths.Length;
            foreach (string path in paths)
                LoadTrack(path, track => { if (callback != null) callback(--left, path); });
        }

        public void PlayCameraAnimation(string name, Transform target, float tweenTime, float normTime, bool changeAxis)
        {
            LoadClip(name, clip =>
            {
                // The target and main camera are checked only when the clip arrives, since either
                // may be gone by then.
                if (clip != null && target != null && MainFor("PlayCameraAnimation") != null)
                    m_Anim.Play(clip, target, tweenTime, normTime, changeAxis);
            });
        }

        public void PreloadCamClip(string name)
        {
            LoadClip(name, null);
        }

        public void PreloadCamClip(string[] names, Action callback)
        {
            int left = names.Length;
            // The callback fires once, when the last load ends, failed or not. With an empty array
            // it never fires.
            foreach (string name in names)
                LoadClip(name, clip => { if (--left == 0 && callback != null) callback(); });
        }

        public ECameraType GetCameraType()
        {
            ICameraComponent cur = Current;
            return cur != null ? cur.GetCameraType() : ECameraType.None;
        }

        public void StopCurCamera()
        {
            // Stops only the leading component; a lower one that is still running takes over next
            // frame.
            ICameraComponent cur = Current;
            if (cur != null) cur.Stop();
        }

        public void SetCameraShakeData(CameraShakeComponent.CameraShakeData[] datas)
        {
            m_ShakeDatas = datas;
        }

        // the shake data of a type is the one at its value in the list Lua gave
        public void ShakeBegin(ECameraShakeType type)
        {
            // For example, a type whose value is 2 uses datas[2]. A value outside the list logs
            // and starts nothing.
            int i = (int)type;
            if (i >= 0 && i < m_ShakeDatas.Length)
                m_Shake.Begin(m_ShakeDatas[i]);
            else
                GameLog.LogWarning("CameraManager.ShakeBegin: no shake data for " + type);
        }

        public void SetAbsoluteLocation(Vector3 pos, Quaternion rot)
        {
            Camera main = MainFor("SetAbsoluteLocation");
            if (main == null) return;
            // Every component stops, so nothing moves the camera next LateUpdate. The shake offset
            // is taken off before the pose is written so it is not carried into the new pose.
            foreach (ICameraComponent c in m_Components) c.Stop();
            m_Shake.Restore();
            main.transform.position = pos;
            main.transform.rotation = rot;
        }

        void LoadTrack(string path, Action<CameraTrack> done)
        {
            CameraTrack track;
            // A cached track answers synchronously. Failures, such as a missing text or a Parse
            // that returns null, are not cached, so each request tries again.
            if (m_Tracks.TryGetValue(path, out track))
            {
                done(track);
                return;
            }
            Load(path, EResType.CameraTracks, obj =>
            {
                TextAsset text = obj as TextAsset;
                track = text != null ? CameraRoadByFile.Parse(path, text.text) : null;
                if (track != null) m_Tracks[path] = track;
                done(track);
            });
        }

        void LoadClip(string name, Action<AnimationClip> done)
        {
            AnimationClip clip;
            // A null key would throw in TryGetValue, so a null name looks up "" instead. The name
            // then goes to Load, which answers null for it.
            if (!m_Clips.TryGetValue(name ?? "", out clip))
            {
                Load(name, EResType.CameraClip, obj =>
                {
                    clip = obj as AnimationClip;
                    if (clip != null) m_Clips[name] = clip;
                    if (done != null) done(clip);
                });
            }
            else if (done != null) done(clip);
        }

        // through the resource layer, which answers an unknown name with null
        void Load(string name, EResType type, Action<UnityEngine.Object> done)
        {
            if (string.IsNullOrEmpty(name))
            {
                // An empty or null name answers null at once, without a warning.
                done(null);
                return;
            }
            AssetSpawnManager.Instance.SpawnAsset(ResHandle.CreateResHandle(name, type), (handle, obj) =>
            {
                if (obj != null) m_Assets.Add(obj);
                else GameLog.LogWarning(string.Format("CameraManager: no {0} '{1}'", type, name));
                done(obj);
            });
        }
        #endregion

        #region field of view
        public void SetBaseFOV(float fov)
        {
            m_BaseFov = fov;
        }

        public void SetAniFOV(float fov)
        {
            m_AnimFov = fov;
        }

        // to fov in time (at FovAccSpeed when 0; at once when immediate), held for hold seconds, then back to the base
        // field of view; hold 0 keeps it
        public void SetFOV(float fov, float time, float hold, bool immediate)
        {
            // When immediate, the start is fov itself, so the lerp stays there. Otherwise it
            // starts from the camera's current value, or from the base without a camera.
            m_FovFrom = immediate ? fov : m_Main != null ? m_Main.fieldOfView : m_BaseFov;
            m_FovTo = fov;
            m_FovTime = time;
            m_FovHold = hold;
            m_FovT = 0;
            if (immediate && m_Main != null) m_Main.fieldOfView = fov;
        }

        void UpdateFov(bool anim)
        {
            float dt = Time.deltaTime;
            if (m_FovT >= 0)
            {
                m_FovT += dt;
                // The override ends hold seconds after its blend time. For example, time 0.5 and
                // hold 2 end at 2.5 s, after which the field of view eases back to the base. With
                // hold 0 it never ends.
                if (m_FovHold > 0 && m_FovT >= m_FovTime + m_FovHold) m_FovT = -1;
            }
            float fov = m_Main.fieldOfView;
            if (anim)
                fov = Mathf.MoveTowards(fov, m_AnimFov, m_FovAccSpeed * dt);
            else if (m_FovT < 0)
                fov = Mathf.MoveTowards(fov, m_BaseFov, m_FovAccSpeed * dt);
            else
                fov = m_FovTime > 0 ? Mathf.Lerp(m_FovFrom, m_FovTo, m_FovT / m_FovTime) : Mathf.MoveTowards(fov, m_FovTo, m_FovAccSpeed * dt);
            m_Main.fieldOfView = fov;
        }
        #endregion

        #region main camera settings
        public void SetOrthographic(bool active)
        {
            Camera main = MainFor("SetOrthographic");
            if (main != null) main.orthographic = active;
        }

        public bool GetOrthorgraphic()
        {
            return m_Main != null && m_Main.orthographic;
        }

        public void SetOrthographicSize(float size)
        {
            Camera main = MainFor("SetOrthographicSize");
            if (main != null) main.orthographicSize = size;
        }

        public void SetCameraToggle(bool state)
        {
            Camera main = MainFor("SetCameraToggle");
            if (main != null) main.enabled = state;
        }

        public void SetCullingMask(int cullingMask)
        {
            Camera main = MainFor("SetCullingMask");
            if (main != null) main.cullingMask = cullingMask;
        }

        public void SetDepth(int depth)
        {
            Camera main = MainFor("SetDepth");
            if (main != null) main.depth = depth;
        }

        public void SetBackground(Color color)
        {
            Camera main = MainFor("SetBackground");
            if (main != null) main.backgroundColor = color;
        }

        public void SetCullDistances(int layer, float distance)
        {
            Camera main = MainFor("SetCullDistances");
            if (main == null) return;
            if (layer < 0 || layer >= 32)
            {
                GameLog.LogWarning("CameraManager.SetCullDistances: no layer " + layer);
                return;
            }
            // Unity returns a copy of the 32 per-layer distances, where 0 means the far clip
            // plane. The array must be written back for the change to apply.
            float[] distances = main.layerCullDistances;
            distances[layer] = distance;
            main.layerCullDistances = distances;
        }

        public void SetCullScene(bool visible)
        {
            Camera main = MainFor("SetCullScene");
            if (main != null) main.cullingMask = visible ? main.cullingMask | SceneLayers : main.cullingMask & ~SceneLayers;
        }

        // the dark scene of a skill: the mask camera (GameConfig.CamMaskUINode) comes on and a dim mask (GameConfig.CamMaskColor)
        // fades in on its layer; light again closes both
        public void SetMaskCameraState(bool dark)
        {
            if (m_MaskCam == null)
            {
                GameLog.LogWarning("CameraManager.SetMaskCameraState: no camera " + GameConfig.CamMaskUINode);
                return;
            }
            m_MaskCam.enabled = dark;
            // A mask opens only when none is open, so repeated dark calls do not stack masks. The
            // camera itself is toggled on every call.
            if (dark && m_MaskIndex == 0)
                m_MaskIndex = UIMaskManager.Instance.OpenMask((EGameLayer)m_MaskCam.gameObject.layer, 0, GameConfig.CamMaskColor, ActionType.FadeIn);
            else if (!dark && m_MaskIndex != 0)
            {
                UIMaskManager.Instance.CloseMask(m_MaskIndex);
                m_MaskIndex = 0;
            }
        }
        #endregion

        #region render textures for the UI
        // a camera looking at obj's position + pos from dist away, turned by rot, renders obj's layer into a new texture
        public LuaRenderTexture GetLuaRT(Transform obj, Vector3 pos, Vector3 rot, float dist, int priority, int width, int height)
        {
            if (IsMaxLuaRT())
            {
                GameLog.LogWarning(string.Format("CameraManager.GetLuaRT: {0} render textures already", m_RTs.Count));
                return null;
            }
            LuaRenderTexture rt = new LuaRenderTexture(width, height);
            // Create allocates the GPU texture now instead of at first render.
            rt.GetTexture().Create();
            Camera cam = new GameObject("rt_camera").AddComponent<Camera>();
            Quaternion q = Quaternion.Euler(rot);
            cam.transform.parent = transform;
            cam.transform.rotation = q;
            // The camera sits dist behind the look point along its own forward. For example, rot
            // (0,0,0) and dist 5 place it at the look point minus (0,0,5), facing +z.
            cam.transform.position = obj.position + pos - q * Vector3.forward * dist;
            cam.targetTexture = rt.GetTexture();
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = GameConfig.CamRTColor;
            // Only objects on obj's layer appear in the texture. depth sets its render order among
            // cameras.
            cam.cullingMask = 1 << obj.gameObject.layer;
            cam.depth = priority;
            m_RTs.Add(rt, cam);
            return rt;
        }

        public void ReleaseLuaRT(LuaRenderTexture rt)
        {
            Camera cam;
            if (!m_RTs.TryGetValue(rt, out cam))
            {
                GameLog.LogWarning("CameraManager.ReleaseLuaRT: not a render texture of the camera manager");
                return;
            }
            m_RTs.Remove(rt);
            if (cam != null) Destroy(cam.gameObject);
            // The entry is removed and the camera destroyed before the texture is released. The
            // LuaRenderTexture object itself stays with the caller.
            rt.GetTexture().Release();
        }

        public bool IsMaxLuaRT()
        {
            return m_RTs.Count >= m_MaxRT;
        }

        public void SetMaxRTCount(int count)
        {
            // Lowering the cap below the current count releases nothing; it only refuses new
            // requests.
            m_MaxRT = count;
        }
        #endregion
    }
}
