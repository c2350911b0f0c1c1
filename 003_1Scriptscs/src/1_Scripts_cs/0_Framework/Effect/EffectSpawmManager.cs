/*
 * Pools effect instances keyed by resource handle. CreateEffect either reactivates a matching
 * entry from the unused pool or builds an empty EffectImpl container and queues it in m_Loadings.
 * Update hands queued handles to ObjSpawnManager a few per frame, and OnLoadedCallback parents the
 * loaded object under the container and moves the entry to m_Usings. DestoryEffect either returns
 * a live entry to the pool or destroys it. Preloads use a separate queue whose callback puts
 * finished entries straight into the pool and fires the batch listener once that queue is empty.
 */
using System;
using UnityEngine;

namespace Engine.Effect {
    public class EffectSpawmManager : SingletonMonoBehaviour<EffectSpawmManager> {
        private Transform m_Trans;
        private Transform m_UnusedRoot;
        /// <summary>
        /// Listener for the current batch preload. It is cleared before each invocation, so it
        /// fires at most once, and always with 0 as its first argument.
        /// </summary>
        private Action<int, string> m_PreloadListener;

        /// <summary>
        /// Cap on load requests issued per Update. A value of 0 or less removes the cap, because
        /// the break also requires FrameLoad &gt; 0. The field is static, so every instance shares
        /// it.
        /// </summary>
        private static int ms_FrameLoad = 2;

        public static int FrameLoad {
            get => ms_FrameLoad;
            set => ms_FrameLoad = value;
        }

        /// <summary>
        /// The same cap for preload requests per Update, with the same rule for values of 0 or
        /// less.
        /// </summary>
        private static int ms_FramePreload = 1;

        public static int FramePreload {
            get => ms_FramePreload;
            set => ms_FramePreload = value;
        }

        /// <summary>
        /// m_Usings holds entries whose load callback has run or that came from the pool. m_Unused
        /// holds pooled inactive entries. m_Loadings holds entries from CreateEffect until their
        /// load callback or DestoryEffect removes them.
        /// </summary>
        private PList<EftHandle> m_Usings = new PList<EftHandle>();
        private PList<EftHandle> m_Unused = new PList<EftHandle>();
        private PList<EftHandle> m_Loadings = new PList<EftHandle>();
        private PList<EftPreLoad> m_Preloads = new PList<EftPreLoad>();

        /// <summary>
        /// Pairs a new container GameObject named "Effect" carrying EffectImpl with the loaded
        /// object's transform in m_Effect. m_Loading becomes true once Update has issued the load
        /// request.
        /// </summary>
        public class EftHandle {
            public EffectImpl m_GameEffect;
            public Transform m_Effect;
            public bool m_Loading;
            public Engine.Resource.ResHandle m_Handle = Engine.Resource.ResHandle.Empty;

            public EftHandle(Engine.Resource.ResHandle handle) {
                m_Handle = handle;
                GameObject go = new GameObject("Effect");
                m_GameEffect = go.AddComponent<EffectImpl>();
                m_Effect = null;
                m_Loading = false;
            }

            /// <summary>
            /// Only drops references and resets the flag; RealDestory is what destroys the
            /// GameObjects.
            /// </summary>
            public void Destroy() {
                if (m_GameEffect != null)
                    m_GameEffect = null;

                m_Effect = null;
                m_Loading = false;
            }
        }

        public PList<EftHandle> Usings => m_Usings;
        public PList<EftHandle> Unused => m_Unused;

        public PList<EftHandle> Loadings => m_Loadings;

        private Transform UnusedRoot => m_UnusedRoot;

        /// <summary>
        /// The loop always works on index 0 and is capped at the starting count. Null entries are
        /// removed directly, and DestoryEffect moves each live entry out of m_Usings into m_Unused,
        /// which UnloadUnused then destroys.
        /// </summary>
        public override void Clear() {
            m_PreloadListener = null;
            if (m_Preloads != null) m_Preloads.Clear();
            m_Loadings?.Clear();
            if (m_Usings != null) {
                for (int i = m_Usings.Size; m_Usings.Size > 0 && i > 0; i--) {
                    if (m_Usings[0] == null || m_Usings[0].m_GameEffect == null) {
                        m_Usings.RemoveAt(0);
                        continue;
                    }

                    DestoryEffect(m_Usings[0].m_GameEffect);
                }
            }

            UnloadUnused();
        }

        /// <summary>
        /// The manager survives scene loads. Its inactive "Unused" child hides every pooled effect
        /// parented under it. Containers parented directly to the manager at zero local position
        /// end up at y = -1000.
        /// </summary>
        private void Awake() {
            m_Trans = transform;
            DontDestroyOnLoad(m_Trans.gameObject);
            GameObject unused = new GameObject("Unused");
            unused.SetActive(false);
            m_UnusedRoot = unused.transform;
            m_UnusedRoot.parent = m_Trans;
            m_Trans.position = new Vector3(0, -1000, 0);
        }

        private void AddUsing(EftHandle effect) {
            m_Usings.Add(effect);
        }

        /// <summary>
        /// Removes and returns the first m_Usings entry holding this EffectImpl, or returns null
        /// when none does.
        /// </summary>
        private EftHandle RemoveUsing(EffectImpl eftImpl) {
            EftHandle handle = null;
            for (int i = 0; i < m_Usings.Size; i++) {
                if (m_Usings[i] != null && m_Usings[i].m_GameEffect == eftImpl) {
                    handle = m_Usings[i];
                    m_Usings.RemoveAt(i);
                    break;
                }
            }

            return handle;
        }

        /// <summary>
        /// Parks the container under the inactive root at zero local position. The entry is
        /// appended even when it or its container is null.
        /// </summary>
        private void AddUnused(EftHandle eft) {
            if (eft != null && eft.m_GameEffect != null) {
                eft.m_GameEffect.Trans.localPosition = Vector3.zero;
                eft.m_GameEffect.Trans.parent = UnusedRoot;
            }

            m_Unused.Add(eft);
        }

        /// <summary>
        /// Takes the first pooled entry whose handle equals the argument and moves its container
        /// back under the manager, so the caller receives it outside the inactive root.
        /// </summary>
        private EftHandle RemoveUnused(Engine.Resource.ResHandle handle) {
            EftHandle eft = null;
            for (int i = 0; i < m_Unused.Size; i++) {
                if (m_Unused[i].m_Handle.Equals(handle)) {
                    eft = m_Unused[i];
                    m_Unused.RemoveAt(i);
                    break;
                }
            }

            if (eft != null && eft.m_GameEffect != null) eft.m_GameEffect.Trans.parent = m_Trans;

            return eft;
        }

        private void AddLoading(EftHandle eft) {
            m_Loadings.Add(eft);
        }

        /// <summary>
        /// Matches only entries whose request has been issued, scanning from the end. When one
        /// handle was requested several times, the most recently queued issued entry receives this
        /// callback's object.
        /// </summary>
        private EftHandle RemoveLoading(Engine.Resource.ResHandle handle) {
            EftHandle eft = null;
            for (int i = m_Loadings.Size - 1; i >= 0; i--) {
                if (m_Loadings[i].m_Loading && m_Loadings[i].m_Handle.Equals(handle)) {
                    eft = m_Loadings[i];
                    m_Loadings.RemoveAt(i);
                    break;
                }
            }

            return eft;
        }

        /// <summary>
        /// Matches by container whatever m_Loading says, so an entry still waiting for Update to
        /// issue its request can be withdrawn as well.
        /// </summary>
        private EftHandle RemoveLoading(EffectImpl eftImpl) {
            EftHandle eft = null;
            for (int i = 0; i < m_Loadings.Size; i++) {
                if (m_Loadings[i] != null && m_Loadings[i].m_GameEffect == eftImpl) {
                    eft = m_Loadings[i];
                    m_Loadings.RemoveAt(i);
                    break;
                }
            }

            return eft;
        }

        /// <summary>
        /// True when a live or pooled entry already uses this handle. Preload calls combine it with
        /// IsLoading to skip duplicates.
        /// </summary>
        private bool HasEffect(Engine.Resource.ResHandle handle) {
            bool exist = false;
            if (m_Usings != null && m_Usings.Size > 0) {
                for (int i = 0; i < m_Usings.Size; i++) {
                    if (m_Usings[i] != null && m_Usings[i].m_Handle.Equals(handle)) {
                        exist = true;
                        break;
                    }
                }
            }

            if (!exist && m_Unused != null && m_Unused.Size > 0) {
                for (int i = 0; i < m_Unused.Size; i++) {
                    if (m_Unused[i] != null && m_Unused[i].m_Handle.Equals(handle)) {
                        exist = true;
                        break;
                    }
                }
            }

            return exist;
        }

        /// <summary>
        /// A null or empty handle counts as not loading. Otherwise the preload queue is checked
        /// first, then m_Loadings.
        /// </summary>
        private bool IsLoading(Engine.Resource.ResHandle handle) {
            if (handle == null || handle.IsEmpty) return false;
            bool isLoad = false;
            if (m_Preloads != null && m_Preloads.Size > 0) {
                for (int i = 0; i < m_Preloads.Size; i++) {
                    if (m_Preloads[i].handle.Equals(handle)) {
                        isLoad = true;
                        break;
                    }
                }
            }

            if (!isLoad && m_Loadings != null && m_Loadings.Size > 0) {
                for (int i = 0; i < m_Loadings.Size; i++) {
                    if (m_Loadings[i] != null && m_Loadings[i].m_Handle.Equals(handle)) {
                        isLoad = true;
                        break;
                    }
                }
            }

            return isLoad;
        }

        /// <summary>
        /// Gives the loaded object back to ObjSpawnManager and immediately destroys the container
        /// GameObject; either part may already be missing.
        /// </summary>
        private void RealDestory(EftHandle eft) {
            if (eft.m_Effect) {
                SingletonMonoBehaviour<Engine.Resource.ObjSpawnManager>.Instance.DestoryObject(eft.m_Effect.gameObject);
                eft.m_Effect = null;
            }

            if (eft.m_GameEffect != null) {
                DestroyImmediate(eft.m_GameEffect.GameObj);
                eft.m_GameEffect = null;
            }
        }

        /// <summary>
        /// On a pool hit the container gets an identity local transform, is marked active and is
        /// returned ready to use. On a miss a new empty container is returned at once and queued,
        /// and it gets content only when OnLoadedCallback runs. Repeated misses for one handle
        /// queue separate entries.
        /// </summary>
        public EffectImpl CreateEffect(Engine.Resource.ResHandle handle) {
            EftHandle eft = RemoveUnused(handle);
            if (eft != null && eft.m_GameEffect != null) {
                eft.m_GameEffect.GameObj.SetActive(true);
                eft.m_GameEffect.Trans.localPosition = Vector3.zero;
                eft.m_GameEffect.Trans.localScale = Vector3.one;
                eft.m_GameEffect.Trans.localRotation = Quaternion.identity;
                eft.m_GameEffect.SetEffectActive(true);
                AddUsing(eft);
            } else {
                eft = new EftHandle(handle);
                AddLoading(eft);
            }

            return eft.m_GameEffect;
        }

        public void DestoryEffect(EffectImpl eftImpl, bool realDestory = false) {
            if (eftImpl == null) return;

            // Reparenting first detaches the container from whatever the caller attached it to,
            // before it is pooled or destroyed.
            eftImpl.Trans.parent = m_Trans;
            EftHandle eft = RemoveUsing(eftImpl);
            if (eft != null) {
                if (eft.m_GameEffect != null) {
                    eft.m_GameEffect.SetEffectActive(false);
                    eft.m_GameEffect.GameObj.SetActive(false);
                    if (!realDestory)
                        AddUnused(eft);
                    else
                        RealDestory(eft);
                } else {
                    Debug.LogWarning("EffectSpawmManager:DestoryEffect eft.m_Impl is null");
                }
            } else {
                // An entry that is still loading has no content to pool, so it is always
                // destroyed. Its later load callback, unless another issued entry shares the
                // handle, finds nothing and hands the object back to ObjSpawnManager.
                eft = RemoveLoading(eftImpl);
                if (eft != null) RealDestory(eft);
            }
        }

        private void OnLoadedCallback(Engine.Resource.ResHandle handle, UnityEngine.Object obj) {
            GameObject go = obj as GameObject;
            // A failed load is only logged; the entry below still moves to m_Usings with an empty
            // container.
            if (go == null) Debug.LogWarning("EffectSpawmManager:Load Effect Failed " + handle.Name);

            EftHandle eft = RemoveLoading(handle);
            if (eft != null) {
                if (eft.m_GameEffect != null) {
                    eft.m_GameEffect.name = handle.Name;
                    if (go != null) {
                        Transform trans = go.transform;
                        eft.m_Effect = trans;
                        eft.m_Effect.parent = eft.m_GameEffect.Trans;
                        trans.localPosition = Vector3.zero;
                        trans.localScale = Vector3.one;
                        trans.localRotation = Quaternion.identity;
                        global::Util.SetLayer(go, eft.m_GameEffect.Trans.gameObject.layer);
                        eft.m_GameEffect.Initialize(go);
                        // Plays or stops the loaded content according to the EffectImpl's active
                        // flag at the moment the load finishes.
                        if (eft.m_GameEffect.IsEffectActive()) {
                            eft.m_GameEffect.Play();
                        } else {
                            eft.m_GameEffect.Stop();
                        }
                    }

                    AddUsing(eft);
                } else {
                    Debug.LogWarning("EffectSpawmManager::OnLoadedCallback eft.m_GameEffect is null");
                    SingletonMonoBehaviour<Engine.Resource.ObjSpawnManager>.Instance.DestoryObject(obj);
                }
            } else {
                SingletonMonoBehaviour<Engine.Resource.ObjSpawnManager>.Instance.DestoryObject(obj);
            }
        }
        
        /// <summary>
        /// Queues a single handle unless it is already live, pooled, queued for preload or loading;
        /// no listener is involved.
        /// </summary>
        public void PreloadEffect(Engine.Resource.ResHandle handle) {
            if (HasEffect(handle) || IsLoading(handle)) return;
            m_Preloads.Add(new EftPreLoad(handle));
        }
        
        public void PreloadEffect(string[] names, int resType, Action<int, string> callback) {
            // Only one batch listener is kept. A pending one is logged, fired with 0 and an empty
            // name, and then replaced.
            if (m_PreloadListener != null) {
                Debug.LogError("<<<<<EffectSpawmManager::PreloadEffect m_PreloadListener not null");
                Action<int, string> lastListener = m_PreloadListener;
                m_PreloadListener = null;
                lastListener(0, string.Empty);
            }

            m_PreloadListener = callback;
            // With null or empty names the new listener stays stored. It fires only when a later
            // preload empties the queue or a later batch replaces it.
            if (names == null || names.Length == 0) return;
            int count = 0;
            for (int i = 0; i < names.Length; i++) {
                Engine.Resource.ResHandle handle = Engine.Resource.ResHandle.CreateResHandle(names[i], resType);
                // Example: names {a, b, c} with a already pooled queue only b and c. That makes
                // count 2, and the listener waits for their callbacks.
                if (HasEffect(handle) || IsLoading(handle)) continue;
                m_Preloads.Add(new EftPreLoad(handle));
                count++;
            }

            // Every name was already present or pending, so no callback will come and the listener
            // fires now.
            if (count == 0 && m_PreloadListener != null) {
                Action<int, string> lastPreloadListenr = m_PreloadListener;
                m_PreloadListener = null;
                lastPreloadListenr(0, string.Empty);
            }
        }

        /// <summary>
        /// Builds the entry straight into the pool: the content is parented under a new container,
        /// initialized, deactivated and parked in m_Unused. A result that is not a GameObject is
        /// only logged, but its queue slot is still released below.
        /// </summary>
        private void PreloadCallback(Engine.Resource.ResHandle handle, UnityEngine.Object obj) {
            GameObject go = obj as GameObject;
            if (go != null) {
                EftHandle eft = new EftHandle(handle);
                eft.m_Effect = go.transform;
                eft.m_GameEffect.name = handle.Name;
                if (eft.m_Effect != null) {
                    eft.m_Effect.parent = eft.m_GameEffect.Trans;
                    eft.m_Effect.localPosition = Vector3.zero;
                    eft.m_Effect.localScale = Vector3.one;
                    eft.m_Effect.localRotation = Quaternion.identity;
                }

                eft.m_GameEffect.Initialize(go);
                eft.m_GameEffect.SetEffectActive(false);
                eft.m_GameEffect.GameObj.SetActive(false);
                AddUnused(eft);
            } else {
                Debug.LogWarning("EffectSpawmManager:OnLoadedCallback is not GameObj " + handle.Name);
            }

            for (int i = 0; i < m_Preloads.Size; i++) {
                if (m_Preloads[i].isLoading && m_Preloads[i].handle.Equals(handle)) {
                    m_Preloads.RemoveAt(i);
                    break;
                }
            }

            // The listener waits until the whole preload queue is empty, including handles queued
            // by other calls. It receives the name of the handle that finished last.
            if (m_PreloadListener != null && m_Preloads.Size == 0) {
                Action<int, string> lastPreloadListener = m_PreloadListener;
                m_PreloadListener = null;
                lastPreloadListener(0, handle.Name);
            }
        }

        /// <summary>
        /// Preload queue entry; isLoading marks that Update has issued its request.
        /// </summary>
        private struct EftPreLoad {
            public bool isLoading;
            public Engine.Resource.ResHandle handle;

            public EftPreLoad(string name, int resType) {
                isLoading = false;
                handle = Engine.Resource.ResHandle.CreateResHandle(name, resType);
            }

            public EftPreLoad(Engine.Resource.ResHandle _handle) {
                isLoading = false;
                handle = _handle;
            }
        }

        /// <summary>
        /// Issues queued requests in list order and skips already issued ones without counting
        /// them. Example: FrameLoad 2 with five unissued loadings issues two this frame, two next
        /// frame and one after that. An exception is logged and ends this frame's issuing.
        /// </summary>
        private void Update() {
            try {
                int loadCount = 0;
                int i;
                for (i = 0; i < m_Loadings.Size; i++) {
                    if (m_Loadings[i] != null && !m_Loadings[i].m_Loading) {
                        m_Loadings[i].m_Loading = true;
                        SingletonMonoBehaviour<Engine.Resource.ObjSpawnManager>.Instance.CreateObject(m_Loadings[i].m_Handle, OnLoadedCallback);
                        loadCount++;
                        if (loadCount >= FrameLoad && FrameLoad > 0) break;
                    }
                }

                int preCount = 0;
                for (int pi = 0; pi < m_Preloads.Size; pi++) {
                    EftPreLoad preload = m_Preloads[pi];
                    if (!preload.isLoading) {
                        preload.isLoading = true;
                        // The struct is a copy, so it must be written back into the list.
                        // Otherwise the isLoading change would be lost and the request would be
                        // issued again every frame.
                        m_Preloads[pi] = preload;
                        SingletonMonoBehaviour<Engine.Resource.ObjSpawnManager>.Instance.CreateObject(preload.handle, PreloadCallback);
                        preCount++;
                        if (FramePreload > 0 && preCount >= FramePreload) break;
                    }
                }
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }
        /// <summary>
        /// Destroys every pooled object and container, clears each entry's references, then empties
        /// the pool, so CreateEffect must load these handles again.
        /// </summary>
        public void UnloadUnused() {
            for (int index = 0; index < m_Unused.Size; index++) {
                RealDestory(m_Unused[index]);
                m_Unused[index].Destroy();
            }

            m_Unused.Clear();
        }
    }
}
