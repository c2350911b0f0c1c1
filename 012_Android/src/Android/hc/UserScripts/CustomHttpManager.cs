/*
 * Runs batches of file downloads on background threads and turns their results into progress and
 * finish callbacks in Update; it also sends small one-off HTTP requests. AsyncRequestFile queues
 * RequestInfo entries. ToBegin starts one thread per entry, each with a CustomHttpItem whose
 * callback clears the entry's active flag and sets its error flag. Update polls every
 * m_ProgressTick frames, sums the bytes read and the finished files, and ends the batch through
 * ToEnd, which calls the finish callback and then Clear. Activation results from worker threads
 * are handed over through m_ActivityResult and delivered in Update.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class CustomHttpManager : SingletonMonoBehaviour<CustomHttpManager>
{
    public delegate void FinishDeglate(bool isSuccess);
    public delegate void ProgressDelegate(long curReadSize, int finishFileCount);
    public delegate void ActivityDelegate(string resultCode);

    private class RequestInfo
    {
        public string m_KeyName;
        public string m_URL;
        public string m_DstPath;
        public bool m_IsActive;
        public bool m_IsError;
    }

    /// <summary>
    /// Frames between progress polls; at 60 frames per second, 5 gives 12 polls a second.
    /// </summary>
    private const int m_ProgressTick = 5;

    /// <summary>
    /// Static, so the queue belongs to the type rather than to one instance.
    /// </summary>
    private static List<RequestInfo> m_RequestInfoList = new List<RequestInfo>();

    private List<CustomHttpItem> m_HttpItemList = new List<CustomHttpItem>();

    private List<Thread> m_ThreadList = new List<Thread>();
    private long curReadSize = 0;

    private FinishDeglate m_OnFinishCallback = null;

    private ProgressDelegate m_OnProgressCallback = null;

    private ActivityDelegate m_ActivityCallback = null;
    private ActivityDelegate m_GMQuestionCallback = null;
    /// <summary>
    /// Set by a worker thread and swapped for null in Update, so each result is delivered once from
    /// Update.
    /// </summary>
    private string m_ActivityResult = null;

    private bool m_IsRunning = false;

    private int m_CurrTick = 0;

    /// <summary>
    /// Also drops the activity and question callbacks. After any batch ends, SetActivityDelegate
    /// must be called again before the next activation result can be delivered.
    /// </summary>
    public override void Clear()
    {
        if (m_RequestInfoList != null)
        {
            m_RequestInfoList.Clear();
        }
        if (m_HttpItemList != null)
        {
            m_HttpItemList.Clear();
        }
        if (m_ThreadList != null)
        {
            m_ThreadList.Clear();
        }
        m_CurrTick = 0;
        m_OnProgressCallback = null;
        m_OnFinishCallback = null;
        m_ActivityCallback = null;
        m_GMQuestionCallback = null;
        m_IsRunning = false;
    }

    public void SetDelegate(ProgressDelegate progressCallback, FinishDeglate finishCallback)
    {
        m_OnProgressCallback = progressCallback;
        m_OnFinishCallback = finishCallback;
    }

    public bool AsyncRequestFile(string keyName, string url, string dstFilePath)
    {
        RequestInfo info = new RequestInfo();
        info.m_KeyName = keyName;
        info.m_URL = url;
        info.m_DstPath = dstFilePath;
        info.m_IsActive = true;
        info.m_IsError = false;
        m_RequestInfoList.Add(info);
        return true;
    }

    public void ToBegin()
    {
        if (m_IsRunning)
        {
            Debug.LogWarning("CustomHttpManager:ToBegin() error, running already!");
            return;
        }
        m_IsRunning = true;
        if (m_RequestInfoList.Count == 0)
        {
            // An empty queue finishes with success at once, inside ToBegin.
            ToEnd(true);
        }
        else
        {
            for (int i = 0; i < m_RequestInfoList.Count; ++i)
            {
                // The local info is captured per iteration, so each item's callback marks its own
                // entry.
                RequestInfo info = m_RequestInfoList[i];
                CustomHttpItem item = new CustomHttpItem(info.m_KeyName, info.m_URL, info.m_DstPath, (keyName, isSuccess) =>
                {
                    info.m_IsError = !isSuccess;
                    info.m_IsActive = false;
                });
                m_HttpItemList.Add(item);
                Thread thread = new Thread(item.ReadToFile);
                thread.IsBackground = true;
                thread.Start();
            }
        }
    }

    private void ToEnd(bool isSuccess)
    {
        if (m_OnFinishCallback != null)
        {
            m_OnFinishCallback(isSuccess);
        }
        Clear();
    }

    private void Update()
    {
        // Checked every frame, whether or not a batch is running.
        string activityResult = Interlocked.Exchange(ref m_ActivityResult, null);
        if (activityResult != null) ReqFinishCallback(activityResult);
        if (m_IsRunning)
        {
            ++m_CurrTick;
            if (m_CurrTick >= m_ProgressTick)
            {
                m_CurrTick = 0;
                curReadSize = 0;
                int finishFileCount = 0;
                bool hasError = false;

                bool isAllFinish = true;

                for (int i = 0; i < m_HttpItemList.Count; ++i)
                {
                    // Items are polled while their threads are still writing; with 300 and 700
                    // bytes read, progress receives 1000.
                    curReadSize += m_HttpItemList[i].GetCurrentReadSize();
                }
                for (int i = 0; i < m_RequestInfoList.Count; ++i)
                {
                    if (!m_RequestInfoList[i].m_IsActive)
                    {
                        ++finishFileCount;
                    }
                    else
                    {
                        isAllFinish = false;
                    }

                    if (m_RequestInfoList[i].m_IsError)
                    {
                        Debug.LogError(string.Format("CustomHttpRequest:Update() error, request url: {0}!", m_RequestInfoList[i].m_URL));
                        hasError = true;
                    }
                }

                if (m_OnProgressCallback != null)
                {
                    m_OnProgressCallback(curReadSize, finishFileCount);
                }

                // A single failed entry ends the batch with false at once, even while other
                // threads are still downloading.
                if (hasError)
                {
                    ToEnd(false);
                    return;
                }

                if (isAllFinish)
                {
                    ToEnd(true);
                }
            }
        }
    }

    public void SetActivityDelegate(ActivityDelegate activityCallback)
    {
        m_ActivityCallback = activityCallback;
    }

    private void ReqFinishCallback(string resultCode)
    {

        if (m_ActivityCallback != null)
        {
            m_ActivityCallback(resultCode);
        }
    }

    public void RequestActivation(string url, string method)
    {
        CustomHttpReq req = new CustomHttpReq(url, method);
        // Runs on the worker thread, so it only stores the result for Update to deliver.
        req.SetDelegate(delegate(string resultCode) { m_ActivityResult = resultCode; });

        Thread thread = new Thread(req.BeginRequest);
        thread.IsBackground = true;
        thread.Start();
    }

    public void RequestActivationMainThread(string url, string method, CustomHttpReq.FinishCallback callback)
    {
        CustomHttpReq req = new CustomHttpReq(url, method);
        req.SetDelegate(callback);

        // Blocks the caller for the whole request and calls back on the same thread.
        req.BeginRequest();
    }

    public void WWWSendRequest(string url, ActivityDelegate callback)
    {
        // There is one shared callback field, so a later call replaces the callback for any
        // request still waiting.
        m_GMQuestionCallback = callback;
        StartCoroutine(SendException(url));
    }

    IEnumerator SendException(string url)
    {
        WWW www = new WWW(Util.UrlEncode(url));
        yield return www;//wait for response
        // On error, only a log line is written and the callback is not called.
        if (www.error == null)
        {
            if (m_GMQuestionCallback != null)
            {
                string result = System.Text.Encoding.UTF8.GetString(www.bytes, 0, www.bytes.Length);
                m_GMQuestionCallback(result);
            }
        }
        else
        {
            Debug.Log("Send error end!" + www.error);
        }
    }
}
