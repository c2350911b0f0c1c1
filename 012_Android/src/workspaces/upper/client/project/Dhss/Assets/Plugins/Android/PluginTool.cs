/*
 * Wraps a Java helper object so game code can reach Android device services: files, logging, asset
 * copying, app install and restart, dialogs and storage paths. Calls go through the single
 * Instance, whose getter runs Init once to build the Java proxy and ask it to initialise. Most
 * bridge methods first check that the platform is Android and return a neutral value elsewhere
 * (false, 0 or an empty string); many also create the proxy themselves if it is still null. The
 * path helpers build directory strings per platform in static StringBuilders, with the data
 * directory feeding the bundle, unpack, client and root paths.
 */
using UnityEngine;

using System.Text;
using System.IO;

public class PluginTool
{
    #region Static Fields
    public const string ms_LKFile = "LKFile";
    public const string ms_LKUpdate = "LKUpdate";

    public const string ms_Ixlelia = "ixlelia";

    /// <summary>
    /// Proxy for the Java PluginTool class; null until Init or the first bridge method that creates
    /// it on demand. All Android calls in this class go through this one object.
    /// </summary>
    private AndroidJavaObject m_Obj_Activity;
    protected static PluginTool mInst = null;

    /// <summary>
    /// Static and true by default, so every instance sees the same choice. It only changes
    /// GetDataDir on Android, which in turn moves RootPath and the bundle, unpack and client
    /// directories.
    /// </summary>
    private static bool shouldUsePersistentDataPath = true;
    public static bool ShouldUsePersistentDataPath
    {
        get { return shouldUsePersistentDataPath; }
        set { shouldUsePersistentDataPath = value; }
    }
    #endregion


    #region Static Properties
    /// <summary>
    /// Creates the instance on first access and runs Init on it. If Init fails, only an error is
    /// logged: the instance is still stored and returned, and Init is not retried on later
    /// accesses.
    /// </summary>
    public static PluginTool Instance
    {
        get
        {
            if (mInst == null)
            {
                mInst = new PluginTool();
                if (!mInst.Init())
                {
                    Debug.LogError("Init PluginTool Failed!");
                }
            }

            return mInst;
        }
    }

    /// <summary>
    /// On Android, builds the Java proxy if needed and returns what the Java Init reports. On other
    /// platforms there is nothing to set up, so it returns true.
    /// </summary>
    public bool Init()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (null == m_Obj_Activity)
            {
                m_Obj_Activity = new AndroidJavaObject("com.ixlelia.t3.PluginTool");
            }
            if (!m_Obj_Activity.Call<bool>("Init"))
                return false;
            return true;
        }
        return true;
    }


    #endregion

    #region Method

    /// <summary>
    /// Unlike most methods below, this one does not create the proxy itself. It uses the object
    /// built by Init, which Instance runs first.
    /// </summary>
    public void HitHard()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            m_Obj_Activity.Call("HitHard");
        }
    }

    /// <summary>
    /// Passes through the long from the Java GetSDFreeSize. It stays 0 off Android.
    /// </summary>
    public long GetSDFreeSize()
    {
        long dwFreeSize = 0;
        if (Application.platform == RuntimePlatform.Android)
        {
            dwFreeSize = m_Obj_Activity.Call<long>("GetSDFreeSize");
        }
        return dwFreeSize;
    }




    /// <summary>
    /// Calls the Java DataExist through the proxy set up by Init and does not create the proxy
    /// here. Returns false off Android.
    /// </summary>
    public bool HasDataFile(string path)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            return m_Obj_Activity.Call<bool>("DataExist", path);
        }
        return false;
    }

    public bool FileExist(string srcPath)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (null == m_Obj_Activity)
            {
                m_Obj_Activity = new AndroidJavaObject("com.ixlelia.t3.PluginTool");
                Debug.Log("Debug.Log( m_Obj_Activity )");
            }
            return m_Obj_Activity.Call<bool>("FileExist", srcPath);
        }
        return false;
    }

    /// <summary>
    /// Sends the path to the Java InstallApk, as InstallApp does, but relies on the proxy already
    /// existing.
    /// </summary>
    public void Install(string file)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            m_Obj_Activity.Call("InstallApk", file);
        }
    }

    public void OpenUrl(string url)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (null == m_Obj_Activity)
            {
                m_Obj_Activity = new AndroidJavaObject("com.ixlelia.t3.PluginTool");
                Debug.Log("Debug.Log( m_Obj_Activity )");
            }
            m_Obj_Activity.Call("OpenUrl", url);
        }
    }

    /// <summary>
    /// Rotates the log before the Java logger starts. Any old backup is deleted, then the current
    /// log is renamed to log_old.txt, so one earlier run is kept. The delete has to come first
    /// because File.Move fails if the target already exists.
    /// </summary>
    public bool InitLogger(string destPath)
    {
        // GetLogDir returns an empty string on iOS, so the iOS paths here are the bare names
        // log.txt and log_old.txt.
        string strLogDir = GetLogDir();

        if (Application.platform == RuntimePlatform.IPhonePlayer
            || Application.platform == RuntimePlatform.Android)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                strLogDir += "log.txt";
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                strLogDir += "Log.txt";
            }

            // GetLogDir is called again to get the bare directory, since strLogDir already carries
            // the file name. The file name's case differs by platform, while the backup name is
            // the same on both.
            string strNewLogFile = GetLogDir() + "log_old.txt";

            if (System.IO.File.Exists(strNewLogFile))
            {
                System.IO.File.Delete(strNewLogFile);
            }

            if (System.IO.File.Exists(strLogDir))
            {
                System.IO.File.Move(strLogDir, strNewLogFile);
            }
        }

        // destPath only goes to the Java logger. It plays no part in the rotation above, which
        // always uses the directory from GetLogDir.
        if (Application.platform == RuntimePlatform.Android)
        {
            if (null == m_Obj_Activity)
            {
                m_Obj_Activity = new AndroidJavaObject("com.ixlelia.t3.PluginTool");
                Debug.Log("Debug.Log( m_Obj_Activity )");
            }
            return m_Obj_Activity.Call<bool>("InitLogger", destPath);
        }
        return false;
    }

    /// <summary>
    /// Hands level, text and stack to the Java WriteLogger and returns its result. Returns false
    /// off Android.
    /// </summary>
    public bool WriteLog(string strLevel, string strText, string strStack)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (null == m_Obj_Activity)
            {
                m_Obj_Activity = new AndroidJavaObject("com.ixlelia.t3.PluginTool");
                Debug.Log("Debug.Log( m_Obj_Activity )");
            }
            return m_Obj_Activity.Call<bool>("WriteLogger", strLevel, strText, strStack);
        }
        return false;
    }

    public void CopyAssets(string assetDir, string destDir)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (null == m_Obj_Activity)
            {
                m_Obj_Activity = new AndroidJavaObject("com.ixlelia.t3.PluginTool");
                Debug.Log("Debug.Log( m_Obj_Activity )");
            }
            string method = "CopyAssets";
            m_Obj_Activity.Call(method, assetDir, destDir);
        }
    }

    /// <summary>
    /// objName and methodName are passed unchanged to the Java CopyAssetsOnThread together with the
    /// two paths. Nothing in this method waits for the copy.
    /// </summary>
    public void CopyAssetsOnThread(string srcFile, string destFile, string objName, string methodName)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (null == m_Obj_Activity)
            {
                m_Obj_Activity = new AndroidJavaObject("com.ixlelia.t3.PluginTool");
            }
            string method = "CopyAssetsOnThread";
            m_Obj_Activity.Call(method, srcFile, destFile, objName, methodName);
        }
    }

    /// <summary>
    /// Same Java call as Install, but this method creates the proxy first if needed and logs when
    /// it does.
    /// </summary>
    public void InstallApp(string appPath)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (null == m_Obj_Activity)
            {
                m_Obj_Activity = new AndroidJavaObject("com.ixlelia.t3.PluginTool");
                Debug.Log("Debug.Log( m_Obj_Activity )");
            }
            string method = "InstallApk";

            m_Obj_Activity.Call(method, appPath);
        }
    }

    /// <summary>
    /// Logs the Java method name, then calls DoRestart. Does nothing off Android.
    /// </summary>
    public void RestartApp()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (null == m_Obj_Activity)
            {
                m_Obj_Activity = new AndroidJavaObject("com.ixlelia.t3.PluginTool");
            }
            string method = "DoRestart";
            Debug.Log("Android Activity Call " + method);
            m_Obj_Activity.Call(method);
        }
    }

    /// <summary>
    /// Returns the string from the Java GetBundleVersion, or an empty string off Android.
    /// </summary>
    public string GetBundleVersion()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (null == m_Obj_Activity)
            {
                m_Obj_Activity = new AndroidJavaObject("com.ixlelia.t3.PluginTool");
                Debug.Log("Debug.Log( m_Obj_Activity )");
            }
            return m_Obj_Activity.Call<string>("GetBundleVersion");
        }
        return "";
    }

    /// <summary>
    /// GetDataDir and GetLogDir build on this path. Off Android it is empty.
    /// </summary>
    public string GetSDCardPath()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (null == m_Obj_Activity)
            {
                m_Obj_Activity = new AndroidJavaObject("com.ixlelia.t3.PluginTool");
            }
            string method = "GetSDCardPath";
            string path = m_Obj_Activity.Call<string>(method);
            return path;
        }
        return "";
    }

    /// <summary>
    /// Shared buffers, each cleared by setting Length to 0 before use. Separate builders keep
    /// nested calls from wiping one another. For example, GetAssetBundleDir fills ms_StringBuilder
    /// while calling GetDataDir, which uses ms_StringBuilderEx.
    /// </summary>
    static System.Text.StringBuilder ms_StringBuilder = new System.Text.StringBuilder(256);
    static System.Text.StringBuilder ms_StringBuilderEx = new System.Text.StringBuilder(128);

    /// <summary>
    /// 资源目录
    /// </summary>
    public string AppContentPath()
    {
        // Returns the base location of packaged content for each platform. It has no scheme
        // prefix, except on Android, where the jar:file URL points into the assets folder inside
        // the archive at Application.dataPath.
        ms_StringBuilder.Length = 0;

        string strResult = string.Empty;

        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                {
                    strResult = ms_StringBuilder.AppendFormat("{0}/Raw/",
                        Application.dataPath).ToString();
                    break;
                }
            case RuntimePlatform.WindowsPlayer:
                {
                    strResult = ms_StringBuilder.AppendFormat("{0}/StreamingAssets/",
                        Application.dataPath).ToString();
                    break;
                }
            default:
                {
                    // The default branch covers every platform not matched above. Android gets the
                    // archive URL, and anything else gets dataPath plus /StreamingAssets/.
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        strResult = ms_StringBuilder.AppendFormat("jar:file://{0}!/assets/",
                            Application.dataPath).ToString();

                    }
                    else
                    {
                        strResult = ms_StringBuilder.AppendFormat("{0}/StreamingAssets/",
                            Application.dataPath).ToString();
                    }
                    break;
                }
        }
        return strResult;
    }

    public string AppContentPathURL()
    {
        ms_StringBuilder.Length = 0;

        string strResult = string.Empty;

        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                {
                    strResult = ms_StringBuilder.AppendFormat("file://{0}/Raw/",
                        Application.dataPath).ToString();
                    break;
                }
            case RuntimePlatform.WindowsPlayer:
                {
                    strResult = ms_StringBuilder.AppendFormat("file://{0}/StreamingAssets/",
                        Application.dataPath).ToString();
                    break;
                }
            default:
                {
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        strResult = ms_StringBuilder.AppendFormat("jar:file://{0}!/assets/",
                            Application.dataPath).ToString();

                    }
                    else
                    {
                        strResult = ms_StringBuilder.AppendFormat("file://{0}/StreamingAssets/",
                            Application.dataPath).ToString();
                    }
                    break;
                }
        }
        return strResult;

    }

    //资源目录    assetbundles 目录
    public string GetAssetBundleDir()
    {
        // On iOS, Windows player and Android this is GetDataDir plus AssetBundles/. GetDataDir
        // already ends with a slash, so none is added here.
        string strResult = string.Empty;
        ms_StringBuilder.Length = 0;
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                {
                    strResult = ms_StringBuilder.AppendFormat("{0}{1}/",
                                GetDataDir(), "AssetBundles").ToString();
                    break;
                }
            case RuntimePlatform.WindowsPlayer:
                {
                    strResult = ms_StringBuilder.AppendFormat("{0}{1}/",
                        GetDataDir(), "AssetBundles").ToString();
                    break;
                }
            default:
                {
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        strResult = ms_StringBuilder.AppendFormat("{0}{1}/",
                               GetDataDir(), "AssetBundles").ToString();
                    }
                    else
                    {
                        // On other platforms the path is built relative to dataPath and then
                        // passed through Util.RemoveUpFolder. Example: dataPath /p/Assets gives
                        // /p/Assets/../../s2-assetbundle-win/GameRes/AssetBundles/ before that
                        // call.
                        strResult = ms_StringBuilder.AppendFormat("{0}/../../s2-assetbundle-win/GameRes/{1}/",
                            Application.dataPath, "AssetBundles").ToString();
                        strResult = Util.RemoveUpFolder(strResult);
                    }
                    break;
                }
        }
        return strResult;
    }

    /// <summary>
    /// A separate builder for GetUnpackDir and GetClientDir, so GetUnpackDirURL can call
    /// GetUnpackDir while it fills ms_StringBuilder.
    /// </summary>
    static System.Text.StringBuilder ms_StringBuilder3rd = new System.Text.StringBuilder(128);


    /// <summary>
    /// On iOS, Windows player and Android this returns GetDataDir plus Unpack/.
    /// </summary>
    public string GetUnpackDir()
    {
        ms_StringBuilder3rd.Length = 0;
        string strResult = string.Empty;
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                {
                    strResult = ms_StringBuilder3rd.AppendFormat("{0}{1}/",
                        GetDataDir(), "Unpack").ToString();
                    break;
                }
            case RuntimePlatform.WindowsPlayer:
                {
                    strResult = ms_StringBuilder3rd.AppendFormat("{0}{1}/",
                        GetDataDir(), "Unpack").ToString();
                    break;
                }
            default:
                {
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        strResult = ms_StringBuilder3rd.AppendFormat("{0}{1}/",
                           GetDataDir(), "Unpack").ToString();
                    }
                    else
                    {
                        // Application.dataPath has no trailing slash, so this branch adds one
                        // itself. The GetDataDir branches do not need to.
                        strResult = ms_StringBuilder3rd.AppendFormat("{0}/{1}/",
                            Application.dataPath, "Unpack").ToString();
                    }
                    break;
                }
        }
        return strResult;
    }


    /// <summary>
    /// Same layout as GetUnpackDir with a folder chosen by the caller. With folder Cfg on Android
    /// and the persistent path on, the result is persistentDataPath/Cfg/.
    /// </summary>
    public string GetClientDir(string folder)
    {
        ms_StringBuilder3rd.Length = 0;
        string strResult = string.Empty;
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                {
                    strResult = ms_StringBuilder3rd.AppendFormat("{0}{1}/",
                        GetDataDir(), folder).ToString();
                    break;
                }
            case RuntimePlatform.WindowsPlayer:
                {
                    strResult = ms_StringBuilder3rd.AppendFormat("{0}{1}/",
                        GetDataDir(), folder).ToString();
                    break;
                }
            default:
                {
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        strResult = ms_StringBuilder3rd.AppendFormat("{0}{1}/",
                           GetDataDir(), folder).ToString();
                    }
                    else
                    {
                        strResult = ms_StringBuilder3rd.AppendFormat("{0}/{1}/",
                            Application.dataPath, folder).ToString();
                    }
                    break;
                }
        }
        return strResult;
    }


    public string GetUnpackDirURL()
    {
        ms_StringBuilder.Length = 0;
        return ms_StringBuilder.AppendFormat("file://{0}", GetUnpackDir()).ToString();
    }

    public string MakeUnpackURL(string filePath)
    {
        ms_StringBuilder.Length = 0;
        return ms_StringBuilder.AppendFormat("file://{0}", filePath).ToString();
    }

    /// <summary>
    /// Takes the text after the last dot of the bundle identifier. For a.b.c that is c; with no
    /// dot, LastIndexOf gives -1 and the whole identifier is kept.
    /// </summary>
    public string GetDataDir()
    {
        string packageName = Application.bundleIdentifier;
        string pName = packageName.Substring(packageName.LastIndexOf(".") + 1);

        ms_StringBuilderEx.Length = 0;
        if (Application.platform == RuntimePlatform.Android)
        {
            // With the persistent path on, the bundle-name segment is not used. With it off, the
            // result is the SD card path plus /ixlelia/c/dhss/ for the example above.
            if (ShouldUsePersistentDataPath)
            {
                return Application.persistentDataPath + "/";
            }
            return ms_StringBuilderEx.AppendFormat("{0}/ixlelia/{1}/dhss/",
                GetSDCardPath(), pName).ToString();

        }
        else
        {
            // Every platform except Android, iOS included, uses the StreamingAssets folder under
            // dataPath as its data directory.
            return ms_StringBuilderEx.AppendFormat("{0}/StreamingAssets/",
               Application.dataPath).ToString();
        }
    }

    /// <summary>
    /// On Android this returns the SD card path plus /ixlelia/ and the last bundle-identifier
    /// segment, ending in a slash so a file name can be appended. Every other platform gets an
    /// empty string.
    /// </summary>
    public string GetLogDir()
    {
        ms_StringBuilder.Length = 0;
        if (Application.platform == RuntimePlatform.Android)
        {
            string packageName = Application.bundleIdentifier;
            string pName = packageName.Substring(packageName.LastIndexOf(".") + 1);
            return ms_StringBuilder.AppendFormat("{0}/ixlelia/{1}/",
                GetSDCardPath(), pName).ToString();

        }
        return string.Empty;
    }

    /// <summary>
    /// On Android this returns Unity's deviceUniqueIdentifier. Elsewhere it returns an empty
    /// string.
    /// </summary>
    public string GetIdfaInfo()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            return SystemInfo.deviceUniqueIdentifier;
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns the int from the Java BeginCopyDataFiles for the two directories, or 0 off Android.
    /// </summary>
    public int BeginCopyDataFiles(string assetDir, string dstDir)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (null == m_Obj_Activity)
            {
                m_Obj_Activity = new AndroidJavaObject("com.ixlelia.t3.PluginTool");
            }

            return m_Obj_Activity.Call<int>("BeginCopyDataFiles", assetDir, dstDir);
        }
        return 0;
    }

    /// <summary>
    /// Returns the name from the Java GetNeedCopyFileName for the given index, or an empty string
    /// off Android. It uses the same proxy as BeginCopyDataFiles.
    /// </summary>
    public string GetCopyFile(int index)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (null == m_Obj_Activity)
            {
                m_Obj_Activity = new AndroidJavaObject("com.ixlelia.t3.PluginTool");
            }

            return m_Obj_Activity.Call<string>("GetNeedCopyFileName", index);
        }

        return "";

    }

    /// <summary>
    /// Like CopyAssetsOnThread, but calls the Java CopyOnThread, passing the object and method
    /// names through unchanged.
    /// </summary>
    public void CopyOnThread(string srcFile, string destFile, string objName, string methodName)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (null == m_Obj_Activity)
            {
                m_Obj_Activity = new AndroidJavaObject("com.ixlelia.t3.PluginTool");
            }
            string method = "CopyOnThread";
            m_Obj_Activity.Call(method, srcFile, destFile, objName, methodName);
        }
    }

    /// <summary>
    /// Calls the Java CopyAFile with both paths and returns nothing, so the outcome is not visible
    /// here.
    /// </summary>
    public void CopyAFile(string srcFile, string destFile)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (null == m_Obj_Activity)
            {
                m_Obj_Activity = new AndroidJavaObject("com.ixlelia.t3.PluginTool");
            }
            string method = "CopyAFile";

            m_Obj_Activity.Call(method, srcFile, destFile);
        }
    }

    //====================弹出框支持===============================
    public void ShowCancel(string title, string message, string button, string cancelDelegate)
    {
        // A null cancelDelegate becomes the fixed string game_main:OnQuitGame:, so the button then
        // routes to that handler. Any non-null value, including an empty string, is passed through
        // as given.
        if (Application.platform == RuntimePlatform.Android)
        {
            if (cancelDelegate == null)
            {
                string messageDelegate = string.Format("game_main:OnQuitGame:");
                AndroidMess(title, message, button, messageDelegate);
            }
            else
            {
                AndroidMess(title, message, button, cancelDelegate);
            }
        }
    }

    /// <summary>
    /// Same null rule as ShowCancel, applied only to the cancel handler. otherDelegate is always
    /// passed through unchanged.
    /// </summary>
    public void ShowCancelAndOther(string title, string message, string button, string other,
                                string cancelDelegate, string otherDelegate)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (cancelDelegate == null)
            {
                Debug.LogWarning("Message Quite Game");
                string messageDelegate = string.Format("game_main:OnQuitGame:");
                AndroidMessDoubleButton(title, message, button, other, messageDelegate, otherDelegate);
            }
            else
            {
                AndroidMessDoubleButton(title, message, button, other, cancelDelegate, otherDelegate);
            }
        }
    }

    /// <summary>
    /// Does nothing off Android. The dialog is shown by the Java ShowProgressDialog.
    /// </summary>
    public void ShowActivityIndicator(string title, string message)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidShowProgressDialog(title, message);
        }
    }

    public void StopActivityIndicator()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidCancleProgressDialog();
        }
    }

    /// <summary>
    /// The private Android helpers repeat the platform check and create the proxy on demand, so
    /// they work even when called before Instance has run Init.
    /// </summary>
    private void AndroidMess(string titleInfo, string messageInfo, string positiveButton,
                            string delFun)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (null == m_Obj_Activity)
            {
                m_Obj_Activity = new AndroidJavaObject("com.ixlelia.t3.PluginTool");
            }

            m_Obj_Activity.Call("Mess",
                titleInfo, messageInfo, positiveButton, delFun);
        }
    }

    private void AndroidMessDoubleButton(string titleInfo, string messageInfo,
                                        string cancelButton, string otherButton,
                                        string cancelFun, string otherFun)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (null == m_Obj_Activity)
            {
                m_Obj_Activity = new AndroidJavaObject("com.ixlelia.t3.PluginTool");
            }

            // Logs both handler strings before the Java call.
            Debug.Log(string.Format("MessDoubleButton1 cancelFun = {0}, otherFun = {1}", cancelFun, otherFun));

            m_Obj_Activity.Call("MessDoubleButton",
                titleInfo, messageInfo, cancelButton, otherButton, cancelFun, otherFun);
        }
    }

    private void AndroidShowProgressDialog(string titleInfo, string messageInfo)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (null == m_Obj_Activity)
            {
                m_Obj_Activity = new AndroidJavaObject("com.ixlelia.t3.PluginTool");
            }

            m_Obj_Activity.Call("ShowProgressDialog",
                titleInfo, messageInfo);
        }
    }

    /// <summary>
    /// Calls the Java method under its exact name CancleProgressDialog, so the spelling must match
    /// the Java side.
    /// </summary>
    private void AndroidCancleProgressDialog()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (null == m_Obj_Activity)
            {
                m_Obj_Activity = new AndroidJavaObject("com.ixlelia.t3.PluginTool");
            }
            m_Obj_Activity.Call("CancleProgressDialog");
        }
    }

    #endregion

    #region Compatibility

    //compatibility
    public string RootPath
    {
        // Returns the current GetDataDir result, so it follows ShouldUsePersistentDataPath.
        get { return GetDataDir(); }

    }
    //compatibility
    public string ScriptRoot
    {
        // Always returns an empty string on every platform.
        get { return ""; }
    }

    #endregion
}
