/*
 * Queues requests to create UI widget objects and spreads their creation over frames. Each
 * CALTENOLoadTask either copies a template GameObject in Update or asks ObjSpawnManager to load
 * from a resource handle, in which case OnLoadedCallback receives the object later. Either way the
 * object is named, parented under the task's widget and reported through the task's callback, or
 * destroyed if the task has no parent. repeat counts creations not yet started and loadingCount
 * counts objects not yet delivered; a task leaves the list only when both reach 0.
 */
using System;
using Engine.Resource;
using UnityEngine;
using UniLua;

namespace Engine.CALTENO
{
    /// <summary>
    /// One batch request: repeat copies named name under parent, made from template when it is set
    /// and loaded from resHandle otherwise. pfn holds a Lua registry reference that Final releases.
    /// </summary>
    public class CALTENOLoadTask
    {
        public ResHandle resHandle;
        public string name;
        public int repeat;
        public GameObject template;
        public int pfn;
        public Action<CALTENOLoadTask, CALTENOWidget, int> callback;
        public int loadingCount;
        public CALTENOWidget parent;
    }


    public class CALTENOSpawner : SingletonMonoBehaviour<CALTENOSpawner>
    {
        private PList<CALTENOLoadTask> m_Loadings;
        /// <summary>
        /// Debug-build switch that appends the resource name to the names of loaded objects.
        /// </summary>
        private static bool ms_AppendUIName = false;
        public static bool AppendUIName
        {
            get { return ms_AppendUIName; }
            set { ms_AppendUIName = value; }

        }

        /// <summary>
        /// Maximum number of creations started per Update, shared across all tasks.
        /// </summary>
        private static int ms_FrameCreate = 3;
        public static int FrameCreate
        {
            get { return ms_FrameCreate; }
            set { ms_FrameCreate = value; }
        }

        #region Init
        private CALTENOSpawner()
        {
            m_Loadings = new PList<CALTENOLoadTask>();
        }

        public override void Clear()
        {
            Final();
        }

        public void Final()
        {
            if (m_Loadings != null)
            {
                // For each task, releases its Lua function reference and cancels its undelivered
                // loads, with one CancelObject call per object still counted in loadingCount.
                for (int i = 0; i < m_Loadings.Size; ++i)
                {
                    CALTENOLoadTask task = m_Loadings[i];
                    if (task != null)
                    {
                        if (task.pfn > 0)
                        {
                            LuaContex contex = LibCore.GetLuaContex();
                            if (contex != null)
                            {
                                ILuaState lua = contex.Lua;
                                if (lua != null)
                                    lua.L_Unref(LuaDef.LUA_REGISTRYINDEX, task.pfn);
                            }
                            task.pfn = 0;
                        }
                    }

                    if (task != null && (!task.resHandle.IsEmpty))
                    {
                        if (task.loadingCount != 0)
                        {
                            for (int j = 0; j < task.loadingCount; ++j)
                            {
                                ObjSpawnManager.Instance.CancelObject(task.resHandle, OnLoadedCallback);
                            }
                        }
                    }
                }
                m_Loadings.Release();
            }
            // After this, Update does nothing until AddLoadTask creates a new list.
            m_Loadings = null;
        }

        #endregion

        #region NewLoadFreamwork
        public void AddLoadTask(CALTENOLoadTask task, bool insertEnd = true)
        {
            if (m_Loadings == null)
                m_Loadings = new PList<CALTENOLoadTask>();
            // loadingCount starts equal to repeat and is decremented as objects are delivered, not
            // as requests are made.
            task.loadingCount = task.repeat;
            if (insertEnd)
                m_Loadings.Add(task);
            else
            {
                // Tasks at the front are served first by Update.
                m_Loadings.Insert(0, task);
            }
        }

        public static void DestroyUIWidget(CALTENOWidget widget)
        {
            if (widget != null)
            {
                GameObject gameObject = widget.gameObject;
                ObjSpawnManager.Instance.DestoryObject (gameObject, true);
            }
        }
        public void Update()
        {
            if (m_Loadings == null)
                return;
            int createdCount = 0;
            for (int i = 0; i < m_Loadings.Size; ++i)
            {
                CALTENOLoadTask task = m_Loadings[i];
                // The budget is shared. With FrameCreate 3, task A at repeat 2 and task B at
                // repeat 4, one frame creates A twice and B once, and the next frame creates B
                // three more times. An asynchronous request uses budget when it is issued, not
                // when it completes.
                while (task.repeat > 0 && (createdCount < FrameCreate))
                {
                    ++createdCount;
                    --task.repeat;
                    if (task.template != null)
                    {
                        // A template copy counts as delivered at once, so loadingCount drops here
                        // rather than in OnLoadedCallback.
                        --task.loadingCount;
                        GameObject gameObj = GameObject.Instantiate(task.template) as GameObject;
                        if (gameObj == null)
                        {
                            Debug.LogWarning("CALTENOSpawner::Update gameObj is null " + task.name);
                        }
                        else if (task.parent == null)
                        {
                            UnityEngine.Object.DestroyObject(gameObj);//避免hui物件的destroy计数大于1
                        }
                        else
                        {
                            gameObj.name = task.name;
                            CALTENOWidget widget = gameObj.GetComponent<CALTENOWidget>() as CALTENOWidget;
                            if (widget != null)
                            {
                                widget.SetParent(task.parent, false);
                            }
                            else
                            {
                                Debug.LogWarning(string.Format("CALTENOSpawner::GameObject({0}) dont has CALTENOWidget ", gameObj.name));
                            }

                            // The third argument is the number of copies this task still has to
                            // create.
                            if (task.callback != null)
                                task.callback(task, widget, task.repeat);
                        }
                    }
                    else if (task.resHandle != null && !task.resHandle.IsEmpty)
                    {
                        // The object arrives later in OnLoadedCallback, which decrements
                        // loadingCount.
                        ObjSpawnManager.Instance.CreateObject(task.resHandle, OnLoadedCallback);
                    }
                    else
                    {
                        Debug.LogWarning("CALTENOSpawner::Update task.resHandle is null or empty");
                    }
                }
                if (createdCount >= FrameCreate)
                {
                    break;
                }
            }
            // Walking backwards keeps the remaining indices valid while finished tasks are
            // removed.
            for (int i = m_Loadings.Size - 1; i >= 0; --i)
            {
                CALTENOLoadTask task = m_Loadings[i];
                if (task.repeat <= 0 && task.loadingCount <= 0)
                {
                    m_Loadings.RemoveAt(i);
                }
            }
        }

        private void OnLoadedCallback(ResHandle handle, UnityEngine.Object obj)
        {
            CALTENOLoadTask task;
            GameObject gameObj = obj as GameObject;
            // A loaded asset that is not a GameObject cannot become a widget, so it is handed back
            // to ObjSpawnManager.
            if (gameObj == null)
            {
                ObjSpawnManager.Instance.DestoryObject(obj, false);
                return;
            }

            bool bErrorCheck = false;

            for (int i = 0; i < m_Loadings.Size; ++i)
            {
                task = m_Loadings[i];
                // Tasks sharing a handle are served in list order, so the first task still waiting
                // for objects takes this one.
                if (task.resHandle.Equals(handle) && task.loadingCount > 0)
                {
                    bErrorCheck = true;
                    --task.loadingCount;
                    if (task.parent == null)
                    {
                        ObjSpawnManager.Instance.DestoryObject(gameObj, true);
                    }
                    else
                    {
                        gameObj.name = task.name;
                        if (Debug.isDebugBuild && AppendUIName)
                        {
                            gameObj.name = gameObj.name + "=RES=" + handle.Name;
                        }
                        CALTENOWidget widget = gameObj.GetComponent<CALTENOWidget>() as CALTENOWidget;
                        if (widget != null)
                        {
                            // Marks the widget as created by the spawner; only asynchronously
                            // loaded widgets get this flag.
                            widget.SpawnerDestroy = true;
                            widget.SetParent(task.parent, false);
                        }
                        else
                        {
                            Debug.LogWarning(string.Format("CALTENOSpawner::GameObject({0}) dont has CALTENOWidget ", gameObj.name));
                        }

                        // Here the count passed is the number of objects this task is still
                        // waiting for.
                        if (task.callback != null)
                            task.callback(task, widget, task.loadingCount);
                    }
                    break;
                }
            }

            // No task was waiting for this handle, so the object is logged and returned to
            // ObjSpawnManager.
            if (bErrorCheck == false)
            {
                Debug.LogWarning("CALTENOSpawner::OnLoadedCallback error " + handle.Name);
                ObjSpawnManager.Instance.DestoryObject(obj, false);
            }
        }

        #endregion
    }
}
