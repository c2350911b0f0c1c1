/*
 * Installs the listed data files in two phases and reports a 0-to-1 progress rate and a final
 * result. ToBegin copies each path into PluginTool's data folder through CustomCopyManager. When
 * the copy succeeds, UnZipBegin extracts each copied .zip on its own background thread;
 * ToUpgradeBegin starts directly at this second phase. Update polls copy counts and unzip sizes
 * for progress, and once the running unzip count reaches zero it deletes the zips and calls ToEnd.
 * ToEnd reports once and resets the state, including m_SrcPaths, so SetParam and SetDelegate come
 * before each run.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;

public class InstallDataControl : MonoBehaviour
{
    public delegate void FinishDelegate(bool isSuccess);
    public delegate void ProgressDelegate(float rate);

    private const int m_TickInvLow = 5;
    private const int m_TickInvHigh = 15;
    /// <summary>
    /// Share of the 0-to-1 range given to the copy phase; at 1, the copy phase spans all of it.
    /// </summary>
    private const float m_CopyInAllRatio = 1f;

    public FinishDelegate m_OnInstallComplete = null;
    public ProgressDelegate m_OnProgressCallback = null;
    public string[] m_SrcPaths;
    private bool m_IsSuccess = true;
    private bool m_IsRunning = false;

    private List<ZipHelper> m_ListUnZipHelper = new List<ZipHelper>();
    private bool m_IsUnZipping = false;
    /// <summary>
    /// Unzip threads still running; set on the main thread and decremented by worker threads
    /// through Interlocked.
    /// </summary>
    private int m_CurThreadCount = 0;
    /// <summary>
    /// One counter shared by the copy and unzip phases, paced by m_TickInvLow and m_TickInvHigh.
    /// </summary>
    private int m_NotifyTick = 0;

    private bool m_IsCopying = false;
    private int m_CurCopyCount = 0;
    private int m_TotalCopyCount = 0;

    public void OnDestroy()
	{
		m_OnInstallComplete = null;
		m_OnProgressCallback = null;
	}
	
    public void SetParam(string[] srcs)
    {
        m_SrcPaths = srcs;
    }

    public void SetDelegate(FinishDelegate finishFunc, ProgressDelegate progressFunc)
    {
        m_OnInstallComplete = finishFunc;
        m_OnProgressCallback = progressFunc;
    }

    public void ToBegin()
    {
		Debug.LogError("<<<<<<<<<<<<<<<ToBegin");
        if (m_IsRunning)
        {
            Debug.LogWarning("InstallDataControl:ToBegin failed, Install Data Is Running!");
            return;
        }
        if (m_SrcPaths == null)
        {
            Debug.LogError("InstallDataControl:ToBegin failed, m_SrcPaths is null!");
            return;
        }
        m_IsRunning = true;
        m_IsSuccess = true;
        CopyBegin();
    }

    public void ToUpgradeBegin()
    {
        if (m_IsRunning)
        {
            Debug.LogWarning("InstallDataControl:ToUpgradeBegin failed, Install Data Is Running!");
            return;
        }
        if (m_SrcPaths == null)
        {
            Debug.LogError("InstallDataControl:ToUpgradeBegin failed, m_SrcPaths is null!");
            return;
        }
        m_IsRunning = true;
        m_IsSuccess = true;
        UnZipBegin();
    }

    private void Update()
    {
        if (m_IsRunning)
        {
            //Copy processing.
            if (m_IsCopying && m_TotalCopyCount != 0)
            {
                ++m_NotifyTick;
                if (m_NotifyTick >= m_TickInvLow)
                {
                    m_NotifyTick = 0;
                    // The non-zero total checked above guards this division; copying 2 of 4 files
                    // reports 0.5.
                    float rate = ((float)m_CurCopyCount / (float)m_TotalCopyCount) * m_CopyInAllRatio;
                    DoInstallProgressCallback(rate);
                }
            }

            //Unzip processing.
            if (m_IsUnZipping && m_ListUnZipHelper.Count != 0)
            {
                ++m_NotifyTick;
                if (m_NotifyTick >= m_TickInvHigh)
                {
                    m_NotifyTick = 0;
                    long curSize = 0;
                    long totalSize = 0;
                    for (int i = 0; i < m_ListUnZipHelper.Count; ++i)
                    {
                        ZipHelper zipHelper = m_ListUnZipHelper[i];
                        if (zipHelper != null)
                        {
                            totalSize += zipHelper.GetTotalSize();
                            curSize += zipHelper.GetCurSize();
                        }
                    }
                    float rate = 0;
                    if (totalSize != 0)
                    {
                        // The unzip fraction is weighted by 0, so the rate equals
                        // m_CopyInAllRatio, which is 1, for the whole unzip phase.
                        rate = (float)curSize / (float)totalSize * 0f + m_CopyInAllRatio;
                        DoInstallProgressCallback(rate);
                    }
                }
            }

            //Unzip end callback.
            if (m_IsUnZipping && m_CurThreadCount == 0)
            {
                // Reached when every started ZipHelper has called ThreadFinishNotify, or at once
                // when no .zip thread was started.
                m_IsUnZipping = false;
                DoInstallProgressCallback(1f);
                if (Debug.isDebugBuild)
                {
                    Debug.Log(string.Format("[UnZip] End Time: {0}", DateTime.Now.ToString("hh:mm:ss.fff")));
                }
                // The zips are removed whether or not extraction succeeded.
                DeleteZip();
                ToEnd();
            }
        }
    }

    private void CopyBegin()
    {
		Debug.LogError("<<<<<<<<<<<<<<<<<<<CopyBegin");
        Debug.Log(string.Format("[Copy] Begin Time: {0}", DateTime.Now.ToString("hh:mm:ss.fff")));
        // Drops requests and callbacks left by an earlier run before new ones are queued.
        CustomCopyManager.Instance.Clear();
        string dstPath = PluginTool.Instance.GetDataDir();
        m_IsCopying = true;
        m_CurCopyCount = 0;
        m_TotalCopyCount = m_SrcPaths.Length;
        CustomCopyManager.Instance.SetDelegate(CopyProgressHandler, CopyFinishHandler);
        for (int i = 0; i < m_SrcPaths.Length; i++)
        {
            Debug.LogError("<<<<<<<<<<<<<<<<<<<CopyFile "+m_SrcPaths[i] + ", "+dstPath );
			// Each file lands at the data folder joined with its listed path, which is where
			// UnZipBegin and DeleteZip look for it later.
			CustomCopyManager.Instance.CopyFile(m_SrcPaths[i], dstPath);
        }
        // An empty m_SrcPaths makes CustomCopyManager end with false, so the install then fails
        // without unzipping.
        CustomCopyManager.Instance.ToBegin();
    }

    private void CopyProgressHandler(int curCopyCount, int totalCopyCount)
    {
		Debug.LogError("<<<<<<<<<<<<<<CopyProgressHandler"+curCopyCount +", "+totalCopyCount);
        m_CurCopyCount = curCopyCount;
    }

    /// <summary>
    /// Called from CustomCopyManager's Update, so UnZipBegin also starts from there.
    /// </summary>
    private void CopyFinishHandler(bool isSuccess)
    {
        Debug.LogError(string.Format("[Copy] End Time: {0}", DateTime.Now.ToString("hh:mm:ss.fff")));
        if (Debug.isDebugBuild)
        {
            Debug.Log(string.Format("[Copy] End Time: {0}", DateTime.Now.ToString("hh:mm:ss.fff")));
        }
        m_IsCopying = false;
        m_IsSuccess = isSuccess;
        if (m_IsSuccess)
        {
            UnZipBegin();
        }
        else
        {
            ToEnd();
        }
    }

    private void ThreadFinishNotify(bool isSuccess)
    {
        // Runs on a ZipHelper thread; Interlocked keeps concurrent decrements from being lost.
        Interlocked.Decrement(ref m_CurThreadCount);
        if (!isSuccess)
        {
            m_IsSuccess = false;
        }
    }

    private bool UnZipBegin()
    {
        Debug.LogError(string.Format("[UnZip] Begin Time: {0}", DateTime.Now.ToString("hh:mm:ss.fff")));
        int i = 0;
        try
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log(string.Format("[UnZip] Begin Time: {0}", DateTime.Now.ToString("hh:mm:ss.fff")));
            }
            m_IsUnZipping = true;
            // Set before any thread starts, because a fast thread may decrement the count during
            // the loop. It then drops by one for each path that starts no thread: "a.zip", "b.txt"
            // and a missing "c.zip" give 3, 2, 1, and the single thread's notify brings it to 0.
            m_CurThreadCount = m_SrcPaths.Length;
            string sdCardPath = PluginTool.Instance.GetDataDir();
            string srcPath = null;
            for (; i < m_SrcPaths.Length; i++)
            {
                srcPath = (sdCardPath + m_SrcPaths[i]);
                if (!m_SrcPaths[i].EndsWith(ZipHelper.ms_ExtZip) || !File.Exists(srcPath))
                {
                    Interlocked.Decrement(ref m_CurThreadCount);
                    continue;
                }
                Debug.LogError("<<<<<<<<<<<<<<<<UnZip" + srcPath);
                // ThreadFinishNotify is the helper's completion callback and reports the result
                // from the worker thread.
                ZipHelper zipHelper = new ZipHelper(srcPath, PluginTool.Instance.GetDataDir(), ThreadFinishNotify);
                zipHelper.Init();
                m_ListUnZipHelper.Add(zipHelper);
                var thread = new Thread(zipHelper.UnZip);
                thread.IsBackground = true;
                thread.Start();
            }
        }
        catch (Exception e)
        {
            Debug.LogError(string.Format("InstallDataControl:UnZipBegin hit Exception: {0}", e.ToString()));
            m_IsSuccess = false;
            // Removes the paths from i onward, none of which started a thread, so the count
            // matches the threads that did start, and Update ends the run once those finish.
            Interlocked.Add(ref m_CurThreadCount, -(m_SrcPaths.Length - i));
            return false;
        }
        return true;
    }
    private void DeleteZip()
    {
        string srcPath = null;
        string sdCardPath = PluginTool.Instance.GetDataDir();
        for (int i = 0; i < m_SrcPaths.Length; i++)
        {
            if (m_SrcPaths[i].EndsWith(ZipHelper.ms_ExtZip))
            {
                srcPath = sdCardPath + m_SrcPaths[i];
                if (File.Exists(srcPath))
                {
                    File.Delete(srcPath);
                }
            }
        }
    }

    private void DoInstallProgressCallback(float percent)
    {
        if (m_OnProgressCallback != null)
        {
            m_OnProgressCallback(percent);
        }
    }

    protected void ToEnd()
    {
		Debug.LogError("<<<<<<<<<<<<<<<<<<<<<<<<<<Install ToEnd");
        if (m_OnInstallComplete != null)
        {
            // Cleared after the call so the result is reported once; m_OnProgressCallback is kept.
            m_OnInstallComplete(m_IsSuccess);
            m_OnInstallComplete = null;
        }
        // With the paths nulled, ToBegin and ToUpgradeBegin refuse to start until SetParam is
        // called again.
        m_SrcPaths = null;
        m_CurThreadCount = 0;
        m_IsRunning = false;
        m_IsSuccess = true;
        //Unzip control.
        m_IsUnZipping = false;
        m_NotifyTick = 0;
        m_ListUnZipHelper.Clear();
        //Copy control.
        m_IsCopying = false;
        m_CurCopyCount = 0;
        m_TotalCopyCount = 0;
    }
}
