/*
 * Copies one file into a destination folder. CopyFile rejects null or empty paths and passes the
 * work to PluginTool through AndroidCopy. DirectCopy copies with System.IO instead, creating the
 * folder when it is missing and overwriting any file of the same name.
 */
using UnityEngine;

public class CopyHelper
{
    public static void CopyFile(string srcPath, string dstPath)
    {
        if (string.IsNullOrEmpty(srcPath) || string.IsNullOrEmpty(dstPath))
        {
            Debug.LogError("CopyHelper:CopyData failed, param is null or empty");
            return;
        }
        AndroidCopy(srcPath, dstPath);
    }

    private static bool AndroidCopy(string zipPath, string sdcardPath)
    {
        // The file name is everything after the last '/'; when there is no '/', LastIndexOf gives
        // -1 and the whole path is used.
        string fileName = zipPath.Substring(zipPath.LastIndexOf('/') + 1);
        // No separator is inserted, so sdcardPath must already end with one: "a/b/data.zip" with
        // "/sd/" gives "/sd/data.zip".
        string dstPath = string.Format("{0}{1}", sdcardPath, fileName);
        PluginTool.Instance.CopyAFile(fileName, dstPath);
        return true;
    }

    private static bool iOSCopy(string zipPath, string sdcardPath)
    {
        return DirectCopy(zipPath, sdcardPath);
    }

    public static bool DirectCopy(string srcPath, string dstDir)
    {
        if (string.IsNullOrEmpty(srcPath) || string.IsNullOrEmpty(dstDir))
        {
            Debug.LogError("CopyHelper:DirectCopy failed, param is null or empty");
            return false;
        }
        if (!System.IO.File.Exists(srcPath))
        {
            Debug.LogError(string.Format("InstallData:CoreCopy failed, no srcPath file => {0}", srcPath));
            return false;
        }
        if (!System.IO.Directory.Exists(dstDir))
        {
            System.IO.Directory.CreateDirectory(dstDir);
        }
        string fileName = srcPath.Substring(srcPath.LastIndexOf('/') + 1);
        // "/sd" and "/sd/" both end up as "/sd/data.zip".
        if (!dstDir.EndsWith("/")) dstDir += "/";
        string dstPath = string.Format("{0}{1}", dstDir, fileName);
        System.IO.File.Copy(srcPath, dstPath, true);
        return true;
    }
}
