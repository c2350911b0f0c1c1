/*
 * Holds one copy request and a one-shot finish callback. CopyFile stores the paths, and ToBegin
 * reads them and reports completion through ToEnd. ToEnd calls the callback with an empty string
 * and then clears it, so it fires at most once per SetDelegate. DirectCopy is a separate
 * synchronous copy: it checks the source through PluginTool, creates the target folder with
 * Util.MakeFolder and overwrites any file with the same name.
 */
using UnityEngine;
using System;

public class CustomCopyItem
{
    private System.Action<string> m_OnFinishCallback = null;
    private CopyRequestInfo m_RequestInfo = null;

    public void SetDelegate(System.Action<string> finishCallback)
    {
        m_OnFinishCallback = finishCallback;
    }

    public void CopyFile(string srcPath, string dstPath)
    {
        CopyRequestInfo info = new CopyRequestInfo();
        info.m_SrcPath = srcPath;
        info.m_DstPath = dstPath;
        m_RequestInfo = info;
    }

    public void ToBegin()
    {
        try
        {
            // When CopyFile was never called, m_RequestInfo is null and this line throws; the
            // catch logs the exception and calls ToEnd(false).
            string srcPath = m_RequestInfo.m_SrcPath;
            string dstPath = m_RequestInfo.m_DstPath;
			ToEnd(true);
        }
        catch (System.Exception e)
        {
			Debug.LogError(string.Format("CustomCopyItem:ToBegin hit exception: {0}", e.ToString()));
            ToEnd(false);
        }
    }

    private void ToEnd(bool isSuccess)
    {
		if(m_OnFinishCallback != null)
		{
			m_OnFinishCallback("");
			m_OnFinishCallback = null;
		}
    }
	
    private bool iOSCopy(string zipPath, string sdcardPath)
    {
        return DirectCopy(zipPath, sdcardPath);
    }
	
	public bool DirectCopy(string srcPath, string dstDir)
	{
		if (string.IsNullOrEmpty(srcPath) || string.IsNullOrEmpty(dstDir))
        {
            Debug.LogError("CopyHelper:DirectCopy failed, param is null or empty");
            return false;
        }
        try
        {
            if (PluginTool.Instance.FileExist(srcPath))
            {
                Util.MakeFolder(dstDir);
                // The target is dstDir joined by Path.Combine with the source's file name, so
                // "x/a.zip" copied into "out" becomes "out/a.zip".
                System.IO.File.Copy(srcPath, System.IO.Path.Combine(dstDir, System.IO.Path.GetFileName(srcPath)), true);
            }
            else
            {
                Debug.LogError("CustomCopyItem::DirectCopy file not  found " + srcPath);
            }
        }
        catch (Exception e)
        {
            Debug.LogError(string.Format("CustomCopyItem::DirectCopy hit Exception {0}, {1}, {2}", e.ToString(), srcPath, dstDir));
        }
		return true;
	}
}
