/*
 * Builds and applies temporary material overrides on a Unity renderer. RendererInfo remembers the
 * renderer's original shared materials and keeps a list of MaterialInfo layers, sorted by material
 * type and then by creation time. Each MaterialInfo loads a template material asynchronously
 * through AssetSpawnManager. Once it loads, the layer makes one copy per original slot, carrying
 * over that slot's main texture, and counts elapsed time toward an optional lifetime. Each
 * UpdateRenderInfos call ages layers, drops expired ones, picks at most one layer per category and
 * rebuilds the renderer's array only when that choice changes. MaterialHelper separately keeps
 * reusable material arrays of lengths 1 to N.
 */
using UnityEngine;
using System;
using Game;
using Game.Common;
using System.Collections.Generic;
using Engine;
using Engine.Utility;
using Engine.Resource;

namespace Game.Avatar
{
    #region material manager helper
    public class MaterialHelper : Singleton<MaterialHelper>
    {
        private static int ms_MaxArrayCount = 5;
        public static int MaxArrayCount
        {
            get { return ms_MaxArrayCount; }
            set { ms_MaxArrayCount = value; }
        }

        private int m_ArrayCount = 0;
        /// <summary>
        /// Jagged cache where row i has length i + 1, so each size has its own preallocated array;
        /// Init(3) gives rows of lengths 1, 2 and 3.
        /// </summary>
        private Material[][] m_Array;

        public void Init(int arrayCount)
        {
            Reset();

            // A count below 1 or above MaxArrayCount (5 unless changed) leaves the helper
            // uninitialised, and every later GetMaterialArray call logs an error and returns null.
            if (arrayCount > 0 && arrayCount <= MaxArrayCount)
            {
                m_ArrayCount = arrayCount;
                m_Array = new Material[arrayCount][];
                for (int i = 0; i < arrayCount; ++i)
                {
                    m_Array[i] = new Material[i + 1];
                }
            }
            else
            {
                Debug.LogError("@ params out of range in MaterialHelper::Init(...)!");
            }
        }

        public void Final()
        {
            Reset();
        }

        public void Reset()
        {
            if (m_Array != null)
            {
                ClearMaterialArray();
                m_Array = null;
            }
        }

        public override void Clear()
        {

        }

        /// <summary>
        /// Copies arrMat[0] to arrMat[size-1] into the cached row of exactly that length and
        /// returns that row; example: size 2 fills and returns m_Array[1]. All rows are cleared at
        /// the start of every call, and the same array comes back for the same size, so a result
        /// must be used before the next call.
        /// </summary>
        public Material[] GetMaterialArray(PList<UnityEngine.Material> arrMat, int size)
        {
            if (null == arrMat || size <= 0)
            {
                return null;
            }
            if (null == m_Array || 0 == m_ArrayCount)
            {
                UnityEngine.Debug.LogError("material plist not Init()");
                return null;
            }
            if (m_ArrayCount < size)
            {
                UnityEngine.Debug.LogError("size out range");
                return null;
            }

            ClearMaterialArray(); //cache's values clear
            int cacheIndex = size - 1;
            for (int i = 0; i < size; ++i)
            {
                m_Array[cacheIndex][i] = arrMat[i];
            }

            return m_Array[cacheIndex];
        }

        /// <summary>
        /// Nulls every slot of every row so the cache holds no references to materials from earlier
        /// calls.
        /// </summary>
        private void ClearMaterialArray()
        {
            if(m_Array == null || m_ArrayCount <= 0)
            {
                return;
            }
            for (int i = 0; i < m_ArrayCount; ++i)
            {
                for (int j = 0; j <= i; ++j)
                {
                    m_Array[i][j] = null;
                }
            }
        }
    }
    #endregion
}

namespace Game.Avatar
{
    /// <summary>
    /// One override layer for a RendererInfo; it owns its instantiated material copies and the
    /// loaded template and releases both in Final.
    /// </summary>
    internal class MaterialInfo
    {
        public static string MainTexName
        {
            get { return ms_MainTexName; }
            set { ms_MainTexName = value; }
        }

        private ResHandle m_Handle = ResHandle.Empty;
        /// <summary>
        /// A negative lifetime means the layer never expires; otherwise it ends once accumulated
        /// m_Time reaches it.
        /// </summary>
        private float m_LifeTime;
        private float m_Time;
        /// <summary>
        /// Real-time timestamp taken in Init; RendererInfo uses it to order layers of the same
        /// type, older first.
        /// </summary>
        private float m_InitTime;
        private EMaterialType m_MatType;
        private Material m_MatTemplete;
        private Material[] m_Materials;

        private RendererInfo m_RenderInfo;

        private static string ms_MainTexName = "_MainTex";

        public float Time { get { return m_Time; } }

        public float InitTime { get { return m_InitTime; } }

        public EMaterialType MatType { get { return m_MatType; } }

        public string Name { get { return m_Handle.Name; } }

        public Material MatTemplete { get { return m_MatTemplete; } }

        public Material[] Materials { get { return m_Materials; } }

        public int MaterialCount { get { return (m_Materials != null) ? m_Materials.Length : 0; } }

        /// <summary>
        /// Example: lifetime 2 with Update(0.5) called four times gives m_Time 2 and IsEnd true;
        /// lifetime -1 never ends.
        /// </summary>
        public bool IsEnd()
        {
            if (m_LifeTime < 0)
            {
                return false;
            }

            return m_Time >= m_LifeTime;
        }

        /// <summary>
        /// Starts the asynchronous template load; Materials stays null, and the layer cannot be
        /// chosen, until OnMatTemleteLoaded runs. The renderer's OriginMaterials should already be
        /// set, since the callback sizes the copies from them.
        /// </summary>
        public void Init(RendererInfo renderInfo, string name, float lifeTime, EMaterialType matType)
        {
            m_RenderInfo = renderInfo;
            m_Handle = ResHandle.CreateResHandle(name, EResType.Material, 0);
            m_MatTemplete = null;
            m_MatType = matType;
            m_LifeTime = lifeTime;
            m_Time = 0;
            m_InitTime = UnityEngine.Time.realtimeSinceStartup;
            SingletonMonoBehaviour<AssetSpawnManager>.Instance.SpawnAsset(m_Handle, OnMatTemleteLoaded);
        }

        public void Final()
        {
            // The copies belong to this layer and are destroyed here; the template came from the
            // spawn manager and is handed back to it instead.
            if (m_Materials != null)
            {
                for (int i = 0; i < m_Materials.Length; ++i)
                {
                    if (m_Materials[i] != null)
                    {
                        UnityEngine.Object.DestroyImmediate(m_Materials[i]);
                        m_Materials[i] = null;
                    }
                }
                m_Materials = null;
            }

            if (m_MatTemplete != null)
            {
                SingletonMonoBehaviour<AssetSpawnManager>.Instance.UnspawnAsset(m_MatTemplete);
            }
            else if(!m_Handle.IsEmpty)
            {
                // If the template never arrived, the pending load is cancelled for this layer's
                // callback.
                SingletonMonoBehaviour<AssetSpawnManager>.Instance.CancelAsset(m_Handle, OnMatTemleteLoaded);
            }

            m_MatTemplete = null;
            m_Handle = ResHandle.Empty;
            m_RenderInfo = null;
        }

        private void OnMatTemleteLoaded(ResHandle handle, UnityEngine.Object obj)
        {
            UnityEngine.Material mat = obj as Material;
            // A non-material result is handed back and the handle emptied, so Final does not
            // cancel a load that already completed; Materials stays null and the layer never
            // becomes active.
            if(mat == null)
            {
                GameLog.LogWarning("MaterialInfo::OnMatTemleteLoaded faild " + handle.Name);
                SingletonMonoBehaviour<AssetSpawnManager>.Instance.UnspawnAsset(obj);
                m_Handle = ResHandle.Empty;
                return;
            }

            m_MatTemplete = mat;
            if (m_RenderInfo.OriginMaterials != null)
            {
                // One copy per original slot keeps slot counts aligned. A renderer with 3
                // materials gets 3 copies, each with the template's settings plus the original
                // texture wherever that slot has a _MainTex property and a texture.
                int count = m_RenderInfo.OriginMaterials.Length;
                m_Materials = new Material[count];
                Material mat2 = null;
                switch (m_MatType)
                {
                // All three types build their copies the same way; they differ only in how
                // RendererInfo selects and combines them.
                case EMaterialType.UniqueEveryOne:
                case EMaterialType.Attach:
                        for (int i = 0; i < count; ++i)
                        {
                            mat2 = UnityEngine.Material.Instantiate(m_MatTemplete);
                            if (m_RenderInfo.OriginMaterials[i] != null && m_RenderInfo.OriginMaterials[i].HasProperty(ms_MainTexName) && m_RenderInfo.OriginMaterials[i].mainTexture != null)
                            {
                                mat2.mainTexture = m_RenderInfo.OriginMaterials[i].mainTexture;
                            } 
                            m_Materials[i] = mat2;
                        }
                        break;
                case EMaterialType.UniqueLast:
                        for (int i = 0; i < count; ++i)
                        {
                            mat2 = UnityEngine.Material.Instantiate(m_MatTemplete);
                            if (m_RenderInfo.OriginMaterials[i] != null && m_RenderInfo.OriginMaterials[i].HasProperty(ms_MainTexName) && m_RenderInfo.OriginMaterials[i].mainTexture != null)
                            {
                                mat2.mainTexture = m_RenderInfo.OriginMaterials[i].mainTexture;
                            }
                            m_Materials[i] = mat2;
                        }
                        break;
               
                }
            }
            else
            {
                Debug.LogWarning("MaterialInfo::Apply m_RenderInfo.OriginMaterials is null");
            }
        }

        /// <summary>
        /// Time advances only through the dt values RendererInfo passes in, not by wall-clock time.
        /// </summary>
        public void Update(float deltaTime)
        {
            m_Time += deltaTime;
        }
    }

    public class RendererInfo
    {
        public Renderer m_Renderer;
        /// <summary>
        /// Snapshot of renderer.sharedMaterials taken in Init; written back whenever no override
        /// applies.
        /// </summary>
        private Material[] m_OriginMaterials;
        private List<MaterialInfo> m_MatsInfos = new List<MaterialInfo>();

        /// <summary>
        /// Layers chosen on the previous update, compared with the new choice to decide whether the
        /// renderer needs a new array.
        /// </summary>
        private MaterialInfo m_ActiveUnique = null;
        private MaterialInfo m_ActiveAttach = null;
        private MaterialInfo m_ActiveMain = null;

        public Material[] OriginMaterials
        {
            get { return m_OriginMaterials; }
        }
        public RendererInfo()
        {
            
        }

        public void Init(Renderer renderer)
        {
            m_Renderer = renderer;
            m_OriginMaterials = renderer.sharedMaterials;
            m_ActiveUnique = null;
            m_ActiveAttach = null;
            m_ActiveMain = null;
        }

        /// <summary>
        /// Finalises and drops every layer without touching the renderer, unlike RevertMaterial.
        /// </summary>
        public void Final()
        {
            m_ActiveUnique = null;
            m_ActiveAttach = null;
            m_ActiveMain = null;
            if (m_MatsInfos != null)
            {
                for (int i = 0; i < m_MatsInfos.Count; ++i)
                {
                    if (m_MatsInfos[i] != null)
                    {
                        m_MatsInfos[i].Final();
                        m_MatsInfos[i] = null;
                    }
                }
                m_MatsInfos.Clear();
            }
        }

        public void SetMaterial(string matName, float lifeTime, EMaterialType matType)
        {
            if (m_MatsInfos == null)
            {
                m_MatsInfos = new List<MaterialInfo>();
            }

            MaterialInfo matInfo = new MaterialInfo();
            matInfo.Init(this, matName, lifeTime, matType);
            m_MatsInfos.Add(matInfo);
            // Re-sorting on every add keeps the list ascending by MatType, then by InitTime, which
            // the backward walk in UpdateRenderInfos relies on.
            m_MatsInfos.Sort(SortMatsInfo);
        }

        static int SortMatsInfo(MaterialInfo a, MaterialInfo b)
        {
            if (a.MatType > b.MatType)
            {
                return 1;
            }
            else if (a.MatType < b.MatType)
            {
                return -1;
            }
            if (a.InitTime > b.InitTime)
            {
                return 1;
            }
            else if (a.InitTime < b.InitTime)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Same cleanup as Final, then restores the original materials at once rather than waiting
        /// for an update.
        /// </summary>
        public void RevertMaterial()
        {
            m_ActiveUnique = null;
            m_ActiveAttach = null;
            m_ActiveMain = null;
            if (m_MatsInfos != null)
            {
                for (int i = 0; i < m_MatsInfos.Count; ++i)
                {
                    if (m_MatsInfos[i] != null)
                    {
                        m_MatsInfos[i].Final();
                        m_MatsInfos[i] = null;
                    }
                }
                m_MatsInfos.Clear();
            }
            m_Renderer.sharedMaterials = m_OriginMaterials;
        }

        public void UpdateRenderInfos(float dt)
        {
            MaterialInfo activeMsUnique = null;
            MaterialInfo activeMsAttach = null;
            MaterialInfo activeMsMain = null;

            if (m_MatsInfos != null)
            {
                // Walking from the end keeps RemoveAt safe during the loop and visits the newest
                // layer of each type first, so the newest ready layer of a type wins.
                for (int i = m_MatsInfos.Count - 1; i >= 0; --i)
                {
                    if (m_MatsInfos[i] == null)
                    {
                        m_MatsInfos.RemoveAt(i);
                        continue;
                    }
                    m_MatsInfos[i].Update(dt);
                    if (m_MatsInfos[i].IsEnd())
                    {
                        m_MatsInfos[i].Final();
                        m_MatsInfos.RemoveAt(i);
                        continue;
                    }

                    // Layers still waiting for their template are skipped but kept, so they can
                    // become active on a later update.
                    if (m_MatsInfos[i].Materials == null)
                    {
                        continue;
                    }

                    switch (m_MatsInfos[i].MatType)
                    {
                        // Once a UniqueLast layer is chosen, layers of the other types visited
                        // after it are ignored; those visited before it stay chosen.
                        case EMaterialType.UniqueEveryOne:
                            if (activeMsUnique == null && activeMsMain == null)
                            {
                                activeMsMain = m_MatsInfos[i];
                            }
                            break;
                        case EMaterialType.Attach:
                            if (activeMsUnique == null && activeMsAttach == null)
                            {
                                activeMsAttach = m_MatsInfos[i];
                            }
                            break;
                        case EMaterialType.UniqueLast:
                            if (activeMsUnique == null)
                            {
                                activeMsUnique = m_MatsInfos[i];
                            }
                            break;
                    }
                }
            }

            // References are compared, so the array is rebuilt only when a different layer is
            // chosen for some category, such as when a new layer finishes loading or the active
            // one expires.
            if(activeMsUnique != m_ActiveUnique ||
                activeMsAttach != m_ActiveAttach ||
                activeMsMain != m_ActiveMain)
            {
                // Layout is main part, then attach copies, then unique copies. The main part is
                // the UniqueEveryOne copies, or the originals when there is neither a main nor a
                // unique layer. Example: 2 originals and only an Attach layer with 2 copies give 4
                // entries, originals first; with a UniqueLast layer chosen and no main layer, the
                // originals are left out.
                int matCount = 0;
                matCount += (activeMsUnique == null) ? 0 : activeMsUnique.MaterialCount;
                matCount += (activeMsAttach == null) ? 0 : activeMsAttach.MaterialCount;
                if(activeMsMain == null)
                {
                    if (activeMsUnique == null && OriginMaterials != null)
                    {
                        matCount += OriginMaterials.Length;
                    }
                }
                else
                {
                    matCount += activeMsMain.MaterialCount;
                }
                // Reached when neither the originals nor the chosen layers contribute any
                // material; the originals are put back.
                if (matCount == 0)
                {
                    m_Renderer.sharedMaterials = OriginMaterials;
                }
                else
                {
                    Material[] mats = new Material[matCount];
                    int index = 0;
                    if (activeMsMain == null)
                    {
                        if (activeMsUnique == null && m_OriginMaterials != null && m_OriginMaterials.Length > 0)
                        {
                            Array.Copy(m_OriginMaterials, 0, mats, index, m_OriginMaterials.Length);
                            index += m_OriginMaterials.Length;
                        }
                    }
                    else if(activeMsMain.MaterialCount > 0)
                    {
                        Array.Copy(activeMsMain.Materials, 0, mats, index, activeMsMain.MaterialCount);
                        index += activeMsMain.MaterialCount;
                    }

                    if (activeMsAttach != null && activeMsAttach.MaterialCount > 0)
                    {
                        Array.Copy(activeMsAttach.Materials, 0, mats, index, activeMsAttach.MaterialCount);
                        index += activeMsAttach.MaterialCount;
                    }

                    if (activeMsUnique != null && activeMsUnique.MaterialCount > 0)
                    {
                        Array.Copy(activeMsUnique.Materials, 0, mats, index, activeMsUnique.MaterialCount);
                        index += activeMsUnique.MaterialCount;
                    }

                    m_Renderer.sharedMaterials = mats;
                }

                m_ActiveUnique = activeMsUnique;
                m_ActiveAttach = activeMsAttach;
                m_ActiveMain = activeMsMain;
            }
        }
    } 
}
