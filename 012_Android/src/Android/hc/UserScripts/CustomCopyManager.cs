/*
 * Copies a queue of files one at a time and reports progress and a result from Unity's Update
 * loop. CopyFile queues path pairs, and ToBegin starts the copy at m_CopyIndex through AtomCopy.
 * AndroidCopyEnd advances the index and raises m_IsCopyOne, and the next Update either starts the
 * following copy or marks the run finished. A later Update calls the finish callback and then
 * Clear, which empties the queue and drops both callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CustomCopyManager : SingletonMonoBehaviour<CustomCopyManager>
{
	private bool m_IsRunning = false;
	private bool m_IsFinished = false;
	private bool m_IsSuccess = false;
	private bool m_IsCopyOne = false;
	
	private List<CopyRequestInfo> m_RequestInfoList = new List<CopyRequestInfo>();	
	private System.Action<bool> m_OnFinishCallback = null;
	private System.Action<int, int> m_OnProgressCallback = null;	
	private int m_CopyIndex = 0;
	
    public override void Clear()
    {
        if (m_RequestInfoList != null)
        {
            m_RequestInfoList.Clear();
        }
        m_OnProgressCallback = null;
        m_OnFinishCallback = null;
        m_IsRunning = false;
        m_IsFinished = false;
		m_IsSuccess = false;
		m_IsCopyOne = false;		
		m_CopyIndex = 0;
    }
	
	public void SetDelegate(System.Action<int, int> progressCallback, System.Action<bool> finishCallback)
	{
		m_OnProgressCallback = progressCallback;
        m_OnFinishCallback = finishCallback;
	}
	
	public void CopyFile(string srcPath, string dstPath)
	{
		if (m_IsRunning)
        {
            Debug.LogError("CustomCopyManager:CopyFile failed, already running copy!");
            return;
        }
        if (string.IsNullOrEmpty(srcPath) || string.IsNullOrEmpty(dstPath))
        {
            Debug.LogError("CustomCopyManager:CopyFile failed, srcPath or dstPath is null!");
            return;
        }
		CopyRequestInfo info = new CopyRequestInfo();
		info.m_SrcPath = srcPath;
		info.m_DstPath = dstPath;		
        m_RequestInfoList.Add(info);		
	}
    
    public void ToBegin()
    {
		Debug.LogError("<<<<<<<<<<<<<<<copy ToBegin");
        if (m_IsRunning)
        {
            Debug.LogError("CustomCopyManager:ToBegin failed, already running copy!");
            return;
        }		
		m_IsRunning = true;
		if(m_OnProgressCallback != null)
        {
            m_OnProgressCallback(0, m_RequestInfoList.Count);
        }
		AtomCopy();
    }
	
	private bool AtomCopy()
	{
		Debug.LogError("<<<<<<<<<<<<<<<copy AtomCopy");
		m_IsCopyOne = false;
		// This is also reached on an empty queue, so a ToBegin with no CopyFile calls ends the run
		// with false.
		if(m_CopyIndex >= m_RequestInfoList.Count)
		{
			Debug.LogError("CustomCopyManager:AndroidCopy failed, m_CopyIndex >= Request Count!");
			ToEnd(false);
			return false;
		}
		string srcPath = m_RequestInfoList[m_CopyIndex].m_SrcPath;
		string dstPath = m_RequestInfoList[m_CopyIndex].m_DstPath;
        // The source gets a fixed folder prefix, and the destination is dstPath with the source
        // path appended: "res.zip" with "/data/" gives "/data/res.zip" before Util.RemoveUpFolder.
        // Both paths then use forward slashes.
        string srcPath1 = Util.RemoveUpFolder("ixlelia/" + srcPath);
        string dstPath1 = Util.RemoveUpFolder(string.Format("{0}{1}", dstPath, srcPath));
        srcPath1 = srcPath1.Replace('\\', '/');
        dstPath1 = dstPath1.Replace('\\', '/');
        Debug.LogError("<<<<android copy " +  srcPath1 +", " + dstPath1 + ", "+this.name );
        if (Application.platform != RuntimePlatform.Android)
        {
            // no Java side to copy and call back: the shipped data folder is a plain folder here
            try
            {
                Util.MakeFolder(System.IO.Path.GetDirectoryName(dstPath1));
                System.IO.File.Copy(PluginTool.Instance.AppContentPath() + srcPath1, dstPath1, true);
            }
            catch (Exception e)
            {
                Debug.LogError("CustomCopyManager:AtomCopy failed, " + e.Message);
                ToEnd(false);
                return false;
            }
            // Called directly here because no plugin message will arrive; the next copy still
            // waits for Update.
            AndroidCopyEnd(dstPath1);
            return true;
        }
        // The object name and method name tell the plugin where to send completion, so
        // AndroidCopyEnd runs after the background copy.
        PluginTool.Instance.CopyOnThread(srcPath1, dstPath1, this.name, "AndroidCopyEnd" );
		return true;
	}
    
    private void AndroidCopyEnd( string str)
    {
        Debug.LogError("<<<<<<<<<<<<<<<copy AndroidCopyEnd " + str );
		// With 3 requests, progress goes (0,3) at ToBegin, then (1,3), (2,3) and (3,3). After
		// (3,3), Update finds that 3 is not below 3 and calls ToEnd(true).
		m_CopyIndex++;
        m_IsCopyOne = true;
		if(m_OnProgressCallback != null)
		{
			m_OnProgressCallback(m_CopyIndex, m_RequestInfoList.Count);
		}        
    }
	
	private void ToEnd(bool isSuccess)
	{
		// This only sets flags; the callback runs in a later Update.
		m_IsFinished = true;
		m_IsSuccess = isSuccess;
	}

	private void Update()
	{
		if(m_IsRunning && m_IsFinished)
		{
			if(m_OnFinishCallback != null)
			{
				m_OnFinishCallback(m_IsSuccess);
			}
			// Clear runs after the callback, so a run queued from inside the finish callback is
			// wiped here.
			Clear();
			return;
		}
		if(m_IsRunning && m_IsCopyOne)
		{
			if(m_CopyIndex < m_RequestInfoList.Count)
			{
				AtomCopy();
			}
			else
			{
				ToEnd(true);
			}
		}
	}
}
